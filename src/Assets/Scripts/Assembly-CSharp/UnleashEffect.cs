/*
 * Status effect subclass that only hands its definition to BaseStatusEffect.
 */
namespace Battle
{
	public class UnleashEffect : BaseStatusEffect
	{
		public UnleashEffect(StatusEffectDefn defn) : base(defn)
		{
		}
	}
}
