/*
 * Holds one graph of execution nodes, loads and saves it as XML, and runs it step by step. Loading
 * reads the graph attributes, builds each node through createNodeType from its type name, and then
 * lets the node read its own data. A run starts with NextInputNode(true) at node id 0. WalkGraph
 * then executes nodes that need no input until it reaches one that waits for input or runs out of
 * links, and NextInputNode(int) resumes from that node along the chosen output. currNode and
 * currentGraph are the shared cursor, and currentGraph moves into another graph when an
 * EnterGraphNode is reached. Per-player seen and completed flags are saved apart from the graph
 * through ToUserXML and FromUserXML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuestSystem;
using UnityEngine;

namespace BeldaRel
{
    [Serializable]
    public class ExecutionGraph
    {
        public string name;
        public string graphKey;

        /// <summary>
        /// This is the graph passed to Execute and GetLinkedNode. It is this graph at construction
        /// and on each fresh start, and an EnterGraphNode points it at another graph.
        /// </summary>
        private ExecutionGraph currentGraph;
        public List<ExecutionNode> nodes = new List<ExecutionNode>(0);

        public string npcKey;

        public bool isInitial;


        //----------------- Player Status: --------------
        private bool _hasSeenPlayer;
        private bool _completedByPlayer;

        public bool HasSeenPlayer
        {
            get { return _hasSeenPlayer; }
            set { _hasSeenPlayer = value; }
        }

        public bool CompletedByPlayer
        {
            get { return _completedByPlayer; }
            set { _completedByPlayer = value; }
        }





        /// <summary>
        /// This is the run cursor, and it is not serialized; null means there is nothing left to
        /// run.
        /// </summary>
        [NonSerialized] private ExecutionNode currNode;

        public ExecutionNode CurrNode
        {
            get { return currNode; }
        }

        public ExecutionGraph()
        {
            currentGraph = this;
        }

        public void FromXML(XMLNode graphNode)
        {
            name = graphNode.GetString("name");
            graphKey = graphNode.GetString("key");

            npcKey = graphNode.GetString("npc");

            isInitial = graphNode.GetBoolean("init");

            foreach (XMLNode nodeNode in graphNode.GetNodesOfType("node"))
            {
                string type = nodeNode.GetString("type");

                // End is the fallback when a node has no type attribute. A name that is not a
                // member of ExecutionNode.Type makes Enum.Parse throw.
                ExecutionNode.Type nodeType = ExecutionNode.Type.End;

                if (type != null)
                    nodeType = (ExecutionNode.Type) Enum.Parse(typeof(ExecutionNode.Type), type);
                else Debug.LogError("XML BeldaRelNode couldn't find a node type. This is death.");

                ExecutionNode node = createNodeType(nodeType);
                node.FromXML(nodeNode);

                nodes.Add(node);
            }
        }

        public void AddNode(ExecutionNode node)
        {
            nodes.Add(node);
        }

        /// <summary>
        /// SendMessage and DebugLog get a plain ExecutionNode, because WalkGraph handles those two
        /// types itself by checking the node type. An unhandled type logs an error and returns
        /// null.
        /// </summary>
        public ExecutionNode createNodeType(ExecutionNode.Type type)
        {
            switch (type)
            {
                case ExecutionNode.Type.Dialogue:
                    return new ConversationNode();
                case ExecutionNode.Type.Decision:
                    return new DecisionNode();
                case ExecutionNode.Type.Command:
                    return new CommandNode();
                case ExecutionNode.Type.Condition:
                    return new ConditionNode();
                case ExecutionNode.Type.GiveQuest:
                    return new GiveQuestNode();
                case ExecutionNode.Type.GiveItem:
                    return new GiveItemNode();
                case ExecutionNode.Type.UpdateCondition:
                    return new UpdateQuestVariableNode();
                case ExecutionNode.Type.SendMessage:
                    return new ExecutionNode();
                case ExecutionNode.Type.Random:
                    return new RandomNode();
                case ExecutionNode.Type.DebugLog:
                    return new ExecutionNode();
                case ExecutionNode.Type.End:
                    return new EndNode();
                case ExecutionNode.Type.Start:
                    return new StartNode();
                default:
                    Debug.LogError("Encountered unhandled Node Type: " + type);
                    break;
            }

            return null;
        }

        public XMLNode ToXML()
        {
            XMLNode graphNode = new XMLNode("beldarel");
            graphNode.SetAttribute("name", name);
            graphNode.SetAttribute("key", graphKey);

            // npc and init are written only when set, under the same attribute names that FromXML
            // reads.
            if (!string.IsNullOrEmpty(npcKey))
                graphNode.SetAttribute("npc", npcKey);

            if (isInitial) graphNode.SetAttribute("init", isInitial.ToString());

            foreach (ExecutionNode node in nodes) graphNode.AddNode(node.ToXML());

            return graphNode;
        }

        public XMLNode ToUserXML()
        {
            // Only player progress is saved, keyed by graphKey so the saved node can be matched
            // back to the right graph.
            XMLNode node = new XMLNode("beldarel");
            node.SetAttribute("key", graphKey);
            node.SetAttribute("seen", _hasSeenPlayer.ToString());
            node.SetAttribute("completed", CompletedByPlayer.ToString());
            return node;
        }

        public void FromUserXML(XMLNode node)
        {
            _hasSeenPlayer = node.GetBoolean("seen");
            CompletedByPlayer = node.GetBoolean("completed");
        }

        public ExecutionNode GetNode(int id)
        {
            // Returns the first node with the id, or null if none has it; a fresh start relies on
            // the start node having id 0.
            return nodes.FirstOrDefault(n => n.id == id);
        }


        public void RemoveLinksWith(int nodeId)
        {
            // Links pointing at the node are removed from every node's outputs, but the node
            // itself stays in the list.
            foreach (ExecutionNode node in nodes)
                node.outputs.RemoveAll(nl => nl.targetNodeId == nodeId);
        }


        public InputNode NextInputNode(bool start)
        {
            // With start false, the walk continues from the current cursor instead of resetting
            // it.
            if (start)
            {
                currentGraph = this;
                currNode = GetNode(0);
            }

            WalkGraph();


            // The flag is set after every step, even when the walk ends without reaching an input
            // node.
            HasSeenPlayer = true;

            if (currNode == null)
                return null;

            // A null result means the walk ran out of links or stopped on a node that is not an
            // input node.
            if (currNode is InputNode) return currNode as InputNode;

            return null;
        }

        public InputNode NextInputNode(int choice)
        {
            if (currNode == null) return null;

            // The choice selects an output of the node that was waiting for input. Links resolve
            // in currentGraph, which may be a nested graph.
            currNode = currNode.GetLinkedNode(currentGraph, choice);
            WalkGraph();


            HasSeenPlayer = true;

            if (currNode == null)
                return null;

            if (currNode is InputNode) return currNode as InputNode;

            return null;
        }

        /// <summary>
        /// Each call handles one node and then recurses. It stops and returns true when the cursor
        /// is null, or at an input node, which is executed but stays as currNode. Example: if node
        /// A is a command linking to input node B, A's Execute returns B, the recursion executes B,
        /// and the walk stops with currNode on B. Each non-input node adds one level of recursion.
        /// </summary>
        private bool WalkGraph()
        {
            if (currNode == null) return true;

            switch (currNode.type)
            {
                case ExecutionNode.Type.DebugLog:
                    HandleDebugLog();
                    // DebugLog and SendMessage nodes always continue along output 0.
                    currNode = currNode.GetLinkedNode(currentGraph, 0);
                    break;
                case ExecutionNode.Type.SendMessage:
                    HandleSendMessage();
                    currNode = currNode.GetLinkedNode(currentGraph, 0);
                    break;
                default:

                    if (currNode is InputNode)
                    {
                        currNode.Execute(currentGraph);
                        return true;
                    }

                    if (currNode is EnterGraphNode)
                    {
                        // The graph is switched before executing, so the entry node and its
                        // successors resolve against the entered graph.
                        currentGraph = (currNode as EnterGraphNode).Graph;
                        currNode = currNode.Execute(currentGraph);
                    }
                    else
                    {
                        currNode = currNode.Execute(currentGraph);
                    }

                    break;
            }

            if (currNode == null) return true;

            return WalkGraph();
        }

        private void HandleDebugLog()
        {
        }

        private void HandleSendMessage()
        {
            // data[0] names the target, data[1] the method, and i_data[1] selects which payload is
            // sent with the message.
            var selectionType =
                currNode.i_data[0]; // How we will select the gameobject to pass the message to 0 = tag, 1 = name, 2 = types


            if (string.IsNullOrEmpty(currNode.data[0]))
            {
                Debug.LogError("SendMessage Node Error: No tag/name/type provided.");
                return;
            }

            if (string.IsNullOrEmpty(currNode.data[1]))        //Check for the call name ( for example target.SendMessage("thecall")
            {
                Debug.LogError("SendMessage Node Error: No Call/ Function name provided.");
                return;
            }

            UnityEngine.Object[] receivers = null;

            if (selectionType == 0)
                //Find the reciever obj based upon the selectiontype (tag), data[0] should contain the tag passed in from the editor. 
            {
                GameObject[] targets = GameObject.FindGameObjectsWithTag(currNode.data[0]);

                receivers = targets;
            }
            else if (selectionType == 1)
            {
                receivers = new UnityEngine.Object[1];
                // GameObject.Find returns null when no active object has the name; the send loop
                // skips that null entry.
                receivers[0] = GameObject.Find(currNode.data[0]);
            }
            else if (selectionType == 2)
            {
                try
                {
                    // Type.GetType needs a resolvable type name. Any exception while resolving or
                    // searching is logged, and nothing is sent.
                    receivers = UnityEngine.Object.FindObjectsOfType(Type.GetType(currNode.data[0]));
                }
                catch
                {
                    Debug.LogError("SendMessage Node Error: Type is not valid [" + currNode.data[0] + "]");
                    return;
                }
            }


            // Null covers selection values other than 0, 1 and 2; an empty array means no object
            // matched the tag or type.
            if (receivers == null)
                return;

            if (receivers.Length == 0)
                return;


            //Check the 'type' (int, string etc) of the data, and then add it to the the object called "data"
            object data = null;

            // Payload kinds: 0 sends no argument, 1 and 4 send the string data[2], 2 sends
            // f_data[0], and 3 sends o_data[0].
            if (currNode.i_data[1] == 1)
            {
                data = currNode.data[2];
            }
            else if (currNode.i_data[1] == 2)
            {
                data = currNode.f_data[0];
            }
            else if (currNode.i_data[1] == 3)
            {
                data = currNode.o_data[0];
            }
            else if (currNode.i_data[1] == 4)
            {
                data = currNode.data[2];
            }
            else if (currNode.i_data[1] == 5)
            {
                throw new NotImplementedException();
            }

            // A type search returns components, while tag and name searches return GameObjects, so
            // the two loops cast differently.
            if (selectionType == 2)
            {
                foreach (Component receiver in receivers)
                {
                    if (receiver == null)
                        continue;

                    if (currNode.i_data[1] == 0) receiver.SendMessage(currNode.data[1]);
                    else receiver.SendMessage(currNode.data[1], data);
                }
            }
            else
            {
                foreach (GameObject receiver in receivers)
                {
                    if (receiver == null)
                        continue;

                    if (currNode.i_data[1] == 0) receiver.SendMessage(currNode.data[1]);
                    else receiver.SendMessage(currNode.data[1], data);
                }
            }
        }
    }
}
