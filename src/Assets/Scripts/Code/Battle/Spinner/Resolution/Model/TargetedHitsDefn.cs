/*
 * Describes a hit count, the hit applied by default and a list of per-hit overrides, stored as a
 * "thds" XML element with a "cnt" attribute.
 */
using System.Collections.Generic;

namespace Battle
{
	public class TargetedHitsDefn
	{
		public const string NodeName = "thds";

		public readonly int HitCount;
		public readonly TargetedHitDefn DefaultHit;
		public List<HitOverrideDefn> HitOverrides = new List<HitOverrideDefn>();

		public TargetedHitsDefn(int hitCount, TargetedHitDefn defaultHit)
		{
			HitCount = hitCount;
			DefaultHit = defaultHit;
		}

		/// <summary>
		/// Writes the default hit as the first child, then each override in list order.
		/// </summary>
		public XMLNode ToXml()
		{
			XMLNode node = new XMLNode(NodeName);
            node.SetAttribute("cnt", this.HitCount.ToString());
            node.AddNode(DefaultHit.ToXml());
			foreach (var hitOverride in HitOverrides)
			{
				node.AddNode(hitOverride.ToXml());
			}
			return node;
		}

		/// <summary>
		/// Returns null for a null or non-"thds" node. A missing "cnt" falls back to 1, the default
		/// hit comes from the first "thd" child, and every "hod" child is parsed into HitOverrides.
		/// </summary>
		public static TargetedHitsDefn FromXml(XMLNode node)
		{
			if (node == null || node.ElementName != NodeName)
			{
				return null;
			}
			TargetedHitsDefn defn = new TargetedHitsDefn(
				node.GetInteger("cnt", 1),
				TargetedHitDefn.FromXml(node.GetFirstNodeOfType(TargetedHitDefn.NodeName)));
			List<XMLNode> overrideNodes = node.GetNodesOfType(HitOverrideDefn.NodeName);
			foreach (var n in overrideNodes)
			{
				defn.HitOverrides.Add(HitOverrideDefn.FromXml(n));
			}
			return defn;
		}
	}
}
