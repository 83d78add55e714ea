namespace ResistanceAcademy
{
    using System.Linq;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Saved answer placement, mapping node id to picket position, alongside the live picket
    /// handlers and answer controllers. Position 0 means unassigned.
    /// </summary>
    public class ComparisonEngineNodesContainer
    {
        private Dictionary<int, int> NodeIdToAssignedPosDic = new Dictionary<int, int>();
        private Dictionary<int, PicketHandler> PicketIdToHandlerDic = new Dictionary<int, PicketHandler>();
        private Dictionary<int, AnswerNodeController> NodeIdToControllerDic = new Dictionary<int, AnswerNodeController>();

        public void UpdateNodePosition(int nodeId, int position)
        {
            // make sure the position is not already assigned to another node
            // handles "hidden answers"
            foreach (var entry in NodeIdToAssignedPosDic.ToList())
            {
                if (entry.Value == position)
                {
                    NodeIdToAssignedPosDic[entry.Key] = 0;
                    Debug.LogWarning("While updating position of node " + nodeId + " to " +
                                     position + ", removed exisitng node " + entry.Key);
                }
            }
            // Move the answer node
            NodeIdToAssignedPosDic[nodeId] = position;
        }

        public void AddAnswerNode(AnswerNodeController node)
        {
            if (node == null)
            {
                return;
            }

            int nodeId = node.ReturnIdentifer();
            if (nodeId < 0)
            {
                return; // node is not active in user progression
            }

            if (NodeIdToAssignedPosDic.ContainsKey(nodeId))
            {
                // Restores the saved picket onto the newly built controller.
                node.PicketAnswerNodeAssignedTo = NodeIdToAssignedPosDic[nodeId];
            }

            NodeIdToControllerDic[nodeId] = node;
        }

        public bool MapAnswerPositions()
        {
            // The PicketHandlers could be missing the pieces of the engine
            // They may not be constructed yet, so first add them to a dictionary
            var pickets = GameObject.FindGameObjectsWithTag("Picket");
            foreach (var picket in pickets)
            {
                var pHandler = picket.GetComponent<PicketHandler>();
                // Handlers accumulate across calls, keyed by picket id.
                PicketIdToHandlerDic[pHandler.PicketIdentifier] = pHandler;
            }

            // Now map all the nodes into the correct positions
            foreach (var item in PicketIdToHandlerDic)
            {
                foreach (var entry in NodeIdToAssignedPosDic)
                {
                    // Every node saved at this picket's position is passed to it.
                    // UpdateNodePosition keeps at most one node per position.
                    if (item.Key == entry.Value)
                    {
                        Debug.Log(entry.Key);
                        AnswerNodeController answer;
                        if (!NodeIdToControllerDic.TryGetValue(entry.Key, out answer)) continue;
                        item.Value.PassParameters(answer);
                    }
                }
            }
            // Always returns true.
            return true;
        }

        public XMLNode ToXML()
        {
            // first create the <userDet> node that is the root for all user data
            var userDetailsNode = new XMLNode("userDet");

            // then create the node with reference to "ComparisonStructure"
            var comparisonEngine = new XMLNode("ComparisonStructure");
            userDetailsNode.AddNode(comparisonEngine);

            // Only node ids that already have a saved entry are written.
            foreach (var entry in NodeIdToAssignedPosDic)
            {
				var item = new XMLNode("item");

				var pos = entry.Value;
                if (NodeIdToControllerDic.ContainsKey(entry.Key))
                {
                	// The live controller's assignment takes precedence over the loaded one, so
                	// moves made since loading are saved.
                	pos = NodeIdToControllerDic[entry.Key].PicketAnswerNodeAssignedTo;
                }

                item.SetAttribute("Reference", entry.Key.ToString());
                item.SetAttribute("Position", pos.ToString());
                comparisonEngine.AddNode(item);
            }

            return userDetailsNode;
        }
    }
}
