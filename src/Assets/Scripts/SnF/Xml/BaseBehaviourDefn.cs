/*
 * Builds a behaviour definition of type T from an XML node, giving null for a null node. Otherwise
 * a new T reads its own data through BehaviourFromXml and then receives every child "m" node
 * through MovesFromXml.
 */
using System.Collections.Generic;

namespace Battle
{
    public abstract class BaseBehaviourDefn
    {
        public static T FromXml<T>(XMLNode behaviourNode) where T : BaseBehaviourDefn, new()
        {
            if (behaviourNode == null)
            {
                return null;
            }

            var defn = new T();
            defn.BehaviourFromXml(behaviourNode);
            defn.MovesFromXml(behaviourNode.GetNodesOfType("m"));
            return defn;
        }

        protected virtual void BehaviourFromXml(XMLNode behaviourNode)
        {
        }
        
        protected abstract void MovesFromXml(List<XMLNode> moveNodes);
    }
}
