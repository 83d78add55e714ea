/*
 * Effect subclass that only forwards its definition to BaseStatusEffect.
 */
using SimpleJSON;
using Sfs2X.Entities.Data;

namespace Battle
{
	public class RevengeEffect : BaseStatusEffect
	{
		public RevengeEffect(StatusEffectDefn defn) : base(defn)
		{
		}
	}
}
