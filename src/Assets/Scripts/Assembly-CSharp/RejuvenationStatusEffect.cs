/*
 * Status effect with no behaviour of its own beyond BaseStatusEffect.
 */
using SimpleJSON;

namespace Battle
{
	public class RejuvenationStatusEffect : BaseStatusEffect
	{
		public RejuvenationStatusEffect(StatusEffectDefn defn) : base(defn)
		{
		}
	}
}
