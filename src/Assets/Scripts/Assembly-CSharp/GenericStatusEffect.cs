/*
 * Status effect that adds nothing beyond BaseStatusEffect's behaviour for its definition.
 */
using SimpleJSON;

namespace Battle
{
	public class GenericStatusEffect : BaseStatusEffect
	{
		public GenericStatusEffect(StatusEffectDefn defn) : base(defn)
		{
		}
	}
}
