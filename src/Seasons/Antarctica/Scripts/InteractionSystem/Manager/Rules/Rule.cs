/*
 * Base component for persistent room rules, each with a key and a RuleType. FromXML picks the
 * concrete class from the node's type attribute, adds it to the given GameObject and lets it read
 * its settings. ToXML writes that type attribute back. Subclasses also load user progress through
 * FillWithUserXML and export it through ToUserXML.
 */
using System;
using UnityEngine;

namespace InteractionSystem.Manager.Rules
{
    public abstract class Rule : MonoBehaviour
    {
        public enum RuleType
        {
            None = 0,
            LimitStateByType = 1
        }

        public const string RuleManagerNodeName = "rules";
        public const string RuleNodeName = "rule";

        private const string TypeAttributeName = "type";

        public string key = "";
        protected abstract RuleType Type { get; }

        protected abstract void FillWithXML(XMLNode node);
        public abstract void FillWithUserXML(XMLNode node);

        public virtual void Debug_UpdateAllProps()
        {
        }

        /// <summary>
        /// Maps each supported RuleType to its component class; None and any unmapped value throw
        /// NotSupportedException.
        /// </summary>
        private static Type GetRuleClassType(RuleType type)
        {
            if (type == RuleType.LimitStateByType)
                return typeof(RuleLimitPropsInStateByType);
            throw new NotSupportedException();
        }

        public virtual XMLNode ToUserXML()
        {
            return new XMLNode(RuleNodeName);
        }

        public virtual XMLNode ToXML()
        {
            var node = new XMLNode(RuleNodeName);
            node.SetAttribute(TypeAttributeName, ((int)Type).ToString());
            return node;
        }

        /// <summary>
        /// Returns null for a null node, a missing GameObject or an unreadable type attribute. On
        /// success it names the object after the type before filling the rule.
        /// </summary>
        public static Rule FromXML(XMLNode node, GameObject ruleGO)
        {
            if (node == null || !ruleGO)
                return null;

            RuleType type;
            if (!node.TryGetEnumAttributeValue(TypeAttributeName, out type))
                return null;

            ruleGO.name = type.ToString();

            var rule = ruleGO.AddComponent(GetRuleClassType(type)) as Rule;
            if (rule == null)
                return null;

            rule.FillWithXML(node);
            return rule;
        }
    }
}
