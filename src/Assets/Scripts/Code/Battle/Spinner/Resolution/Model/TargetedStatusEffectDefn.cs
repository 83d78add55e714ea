/*
 * Couples a status effect definition with a target, stored as a "tsef" XML element with a "tar"
 * attribute and, when the definition is present, a nested definition element.
 */
namespace Battle
{
	public struct TargetedStatusEffectDefn
	{
		public const string NodeName = "tsef";

		public readonly StatusEffectDefn Defn;
		public readonly Target Target;

		public TargetedStatusEffectDefn(StatusEffectDefn defn, Target target)
		{
			Defn = defn;
			this.Target = target;
		}

		public XMLNode ToXml()
		{
			XMLNode node = new XMLNode(NodeName);
			if (Defn != null)
			{
				node.AddNode(Defn.ToXml());
			}
			node.SetAttribute("tar", Target.ToString());
			return node;
		}

		/// <summary>
		/// A null or non-"tsef" node gives default(TargetedStatusEffectDefn). Otherwise the
		/// definition is read from the first "sed" child.
		/// </summary>
		public static TargetedStatusEffectDefn FromXml(XMLNode node)
		{
			if (node == null || node.ElementName != NodeName)
			{
				return default(TargetedStatusEffectDefn);
			}
			return new TargetedStatusEffectDefn(
				StatusEffectDefn.FromXml(node.GetFirstNodeOfType("sed")),
                Target.FromString(node.GetString("tar")));
		}
	}
}
