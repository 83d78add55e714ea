/*
 * Status effect subclass that only passes its definition to BaseStatusEffect.
 */
using SimpleJSON;

namespace Battle
{
	public class RageStatusEffect : BaseStatusEffect
	{
		public RageStatusEffect(StatusEffectDefn defn) : base(defn)
		{
		}
	}
}
