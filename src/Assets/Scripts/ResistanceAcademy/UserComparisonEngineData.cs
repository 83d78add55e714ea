/*
 * Stores a user's answer placements for a comparison engine. Writing appends the container's XML,
 * a "userDet" element holding "ComparisonStructure" with one "item" per node. Reading walks the
 * same path and passes each item's Reference and Position to UpdateNodePosition, and stops
 * silently if any level is missing.
 */
namespace ResistanceAcademy
{
    public class UserComparisonEngineData : UserActivityData
    {
        private ComparisonEngineNodesContainer picketStates;

        /// <summary>
        /// Created on first access, so the getter never returns null.
        /// </summary>
        public ComparisonEngineNodesContainer PicketStates
        {
            get
            {
                if (picketStates == null)
                {
                    picketStates = new ComparisonEngineNodesContainer();
                }
                return picketStates;
            }
        }

        /// <summary>
        /// These names must match the ones the container's ToXML writes, or saved placements will
        /// not be read back.
        /// </summary>
        private const string ComparisonEngineNodeName = "ComparisonStructure";
        private const string PicketStateNodeName = "item";
        private const string PicketIdAttrName = "Reference";
        private const string PicketPosAttrName = "Position";

        protected override void AddToDetailsNode(XMLNode node)
        {
            if (node == null || PicketStates == null)
            {
                return;
            }
            node.AddNode(PicketStates.ToXML());
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
            if (node == null)
            {
                return;
            }
            
            var userDetailsNode = node.GetFirstNodeOfType("userDet");
            if (userDetailsNode == null)
            {
                return;
            }
            
            var comparisonEngine = userDetailsNode.GetFirstNodeOfType(ComparisonEngineNodeName);
            if (comparisonEngine == null)
            {
                return;
            }

            // Existing entries are not cleared, so a second read merges into what is already
            // stored.
            var pickets = comparisonEngine.GetNodesOfType(PicketStateNodeName);
            foreach (var picket in pickets)
            {
                // For example, Reference="7" and Position="3" move node 7 to picket 3 and set any
                // other node holding position 3 to 0; int.Parse throws on non-integer values.
                PicketStates.UpdateNodePosition(int.Parse(picket.GetAttribute(PicketIdAttrName)),
                                                int.Parse(picket.GetAttribute(PicketPosAttrName)));
            }
        }
    }
}
