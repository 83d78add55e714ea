/*
 * Pairs a party with a status effect type as a condition and writes it as an "rcd" XML element
 * whose "tar" and "sef" attributes hold the enum names.
 */
namespace Battle
{
	public struct ResolutionConditionDefn
	{
		public readonly Target.PartyType Target;
		public readonly StatusEffectType StatusEffect;

		public ResolutionConditionDefn(Target.PartyType target, StatusEffectType statusEffect)
		{
			this.Target = target;
			this.StatusEffect = statusEffect;
		}

		public XMLNode ToXml()
		{
			XMLNode node = new XMLNode("rcd");
			node.SetAttribute("tar", this.Target.ToString());
			node.SetAttribute("sef", this.StatusEffect.ToString());
			return node;
		}
	}
}
