/*
 * Couples a target with a damage range and a splash multiplier, stored as a "thd" XML element
 * whose "tar", "dam" and "mul" attributes come from each part's string form.
 */
namespace Battle
{
	public struct TargetedHitDefn
	{
		public const string NodeName = "thd";

		public readonly Target Target;
		public readonly DamageDefn Damage;
		private const float DefaultSplashDamageMultiplier = 1.0f;
		/// <summary>
		/// ResolutionDefn uses this to scale the displayed damage for non-primary party members.
		/// </summary>
		public readonly float SplashDamageMultiplier;

		public TargetedHitDefn(Target target, DamageDefn damage, float splashDamageMulitplier)
		{
			Target = target;
			Damage = damage;
			SplashDamageMultiplier = splashDamageMulitplier;
		}

		private static TargetedHitDefn Default()
		{
			return new TargetedHitDefn(Target.Default(), DamageDefn.Default(), DefaultSplashDamageMultiplier);
		}

		public XMLNode ToXml()
		{
			XMLNode node = new XMLNode(NodeName);
            node.SetAttribute("tar", this.Target.ToString());
            node.SetAttribute("dam", this.Damage.ToString());
            node.SetAttribute("mul", this.SplashDamageMultiplier.ToString());
			return node;
		}

		/// <summary>
		/// A null or non-"thd" node gives default(TargetedHitDefn), whose multiplier is 0 rather
		/// than DefaultSplashDamageMultiplier. A matching node with no "mul" attribute falls back
		/// to 1.
		/// </summary>
		public static TargetedHitDefn FromXml(XMLNode node)
		{
			if (node == null || node.ElementName != NodeName)
			{
				return default(TargetedHitDefn);
			}
			return new TargetedHitDefn(
                Target.FromString(node.GetString("tar")),
                DamageDefn.FromString(node.GetString("dam")),
                (float) node.GetDouble("mul", DefaultSplashDamageMultiplier));
		}
	}
}
