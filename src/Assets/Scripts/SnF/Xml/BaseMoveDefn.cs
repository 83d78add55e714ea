/*
 * Reads and writes move definitions as "m" XML nodes. FromXml picks a concrete subclass from the
 * "typ" attribute and lets it read its key and name. It then passes any "a" child nodes to
 * ActionsFromXml. ToXml works the other way, writing type, key and name and then appending the
 * nodes returned by ActionsToXml. Subclasses extend these virtual hooks and supply TypeAsString.
 */
using System;
using System.Collections.Generic;

namespace Battle
{
    public abstract class BaseMoveDefn
    {
        public string Key { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Returns null only for a null node or one not named "m"; an unrecognised "typ" throws
        /// from Instantiate instead.
        /// </summary>
        public static BaseMoveDefn FromXml(XMLNode moveNode)
        {
            if (moveNode == null)
            {
                return null;
            }

            if (moveNode.ElementName != "m")
            {
                return null;
            }

            var type = moveNode.GetAttribute("typ");
            var defn = Instantiate(type);
            defn.MoveFromXml(moveNode);
            List<XMLNode> actionNodes;
            if (TryGetActionNodes(moveNode, out actionNodes))
            {
                defn.ActionsFromXml(actionNodes);
            }

            return defn;
        }

        /// <summary>
        /// Type, key and name are written first, then one child per node from ActionsToXml, which
        /// gives none by default.
        /// </summary>
        public XMLNode ToXml()
        {
            var moveNode = new XMLNode("m");
            
            MoveToXml(moveNode);

            var actionNodes = ActionsToXml();
            foreach (var node in actionNodes)
            {
                moveNode.AddNode(node);
            }
            
            return moveNode;
        }

        protected virtual void MoveFromXml(XMLNode moveNode)
        {
            if (moveNode == null)
            {
                return;
            }

            Key = moveNode.GetString("key");
            Name = moveNode.GetTextNode("nam");
        }

        protected virtual void MoveToXml(XMLNode moveNode)
        {
            if (moveNode == null)
            {
                return;
            }

            moveNode.SetAttribute("typ", TypeAsString());
            moveNode.SetAttribute("key", Key);
            moveNode.AddTextNode("nam", Name);
        }

        protected virtual void ActionsFromXml(List<XMLNode> actionNodes)
        {
        }

        protected virtual List<XMLNode> ActionsToXml()
        {
            return new List<XMLNode>();
        }

        public abstract string TypeAsString();

        /// <summary>
        /// Maps "spn", "ran" and "sef" to their subclasses; any other value throws
        /// NotSupportedException.
        /// </summary>
        private static BaseMoveDefn Instantiate(string type)
        {
            switch (type)
            {
                case "spn":
                    return new SpinnerMoveDefn();
                case "ran":
                    return new RandomMoveDefn();
                case "sef":
                    return new StatusEffectMoveDefn();
            }

            throw new NotSupportedException("Unknown move type: " + type);
        }

        /// <summary>
        /// False when there are no "a" children, so ActionsFromXml is skipped for such moves.
        /// </summary>
        private static bool TryGetActionNodes(XMLNode moveNode, out List<XMLNode> actionNodes)
        {
            actionNodes = new List<XMLNode>();
            if (moveNode == null)
            {
                return false;
            }

            actionNodes = moveNode.GetNodesOfType("a");
            return actionNodes.Count > 0;
        }

        /// <summary>
        /// A null info still yields an empty "a" node.
        /// </summary>
        protected static XMLNode CreateActionNode(ActionInfo info)
        {
            var actionNode = new XMLNode("a");
            if (info != null)
            {
                actionNode.AddNode(info.ToXml());
            }

            return actionNode;
        }
    }
}
