/*
 * Holds an action's hits and status effects and converts them to and from an XMLNode tree.
 */
using System.Collections.Generic;

namespace Battle
{
	// What one action of a move does: its hits and the status effects it applies, read from and written to an <info> node.
	public class ActionInfo
	{
		public const string NodeName = "info";

		public TargetedHitsDefn Hits { get; private set; }
		private List<TargetedStatusEffectDefn> statusEffects = new List<TargetedStatusEffectDefn>();
		public IEnumerable<TargetedStatusEffectDefn> StatusEffects { get { return statusEffects; } }

		public ActionInfo(TargetedHitsDefn hits, List<TargetedStatusEffectDefn> effects)
		{
			Hits = hits;
			// A null list keeps the empty list from the field initializer, so StatusEffects is
			// never null.
			statusEffects = effects ?? statusEffects;
		}

		public XMLNode ToXml()
		{
			XMLNode node = new XMLNode(NodeName);
			// Hits is written first when present, followed by each status effect in list order.
			if (Hits != null)
			{
				node.AddNode(Hits.ToXml());
			}
			foreach (var effect in statusEffects)
			{
				node.AddNode(effect.ToXml());
			}
			return node;
		}

		public static ActionInfo FromXml(XMLNode node)
		{
			// Returns null for a missing node or for an element with another name.
			if (node == null || node.ElementName != NodeName)
			{
				return null;
			}
			List<TargetedStatusEffectDefn> effects = new List<TargetedStatusEffectDefn>();
			foreach (var n in node.GetNodesOfType(TargetedStatusEffectDefn.NodeName))
			{
				effects.Add(TargetedStatusEffectDefn.FromXml(n));
			}
			// Only the first hits child is read; every status effect child is parsed in document
			// order.
			return new ActionInfo(TargetedHitsDefn.FromXml(node.GetFirstNodeOfType(TargetedHitsDefn.NodeName)), effects);
		}
	}
}
