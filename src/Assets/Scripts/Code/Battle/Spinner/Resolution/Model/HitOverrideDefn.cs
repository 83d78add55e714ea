/*
 * Pairs a hit number with a TargetedHitDefn, stored as an "hod" XML element with a "num" attribute
 * around a nested hit element.
 */
namespace Battle
{
	public class HitOverrideDefn
	{
		public const string NodeName = "hod";

		public readonly int HitNum;
		public readonly TargetedHitDefn Hit;

		public HitOverrideDefn(int hitNum, TargetedHitDefn hit)
		{
			HitNum = hitNum;
			Hit = hit;
		}

		public XMLNode ToXml()
		{
			XMLNode node = new XMLNode(NodeName);
			node.SetAttribute("num", HitNum.ToString());
			node.AddNode(Hit.ToXml());
			return node;
		}

		/// <summary>
		/// Returns null for a null or non-"hod" node; -1 is passed as the fallback when "num" is
		/// missing.
		/// </summary>
		public static HitOverrideDefn FromXml(XMLNode node)
		{
			if (node == null || node.ElementName != NodeName)
			{
				return null;
			}
			return new HitOverrideDefn(
				node.GetInteger("num", -1),
				TargetedHitDefn.FromXml(node.GetFirstNodeOfType(TargetedHitDefn.NodeName)));
		}
	}
}
