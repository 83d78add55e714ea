using SimpleJSON;
using Sfs2X.Entities.Data;

namespace Battle
{
	/// <summary>
	///   Minion now can be used to do actions based on dodges like
	///   using attackTarget of dozer
	/// </summary>
	/// New status effect with following paramters 
	/// <paramref name="round"> number of rounds left</paramref>
	/// <paramref name="value"> number of dodges Minion must have done in last battle round</paramref>
	public class DodgeStatusEffect : BaseStatusEffect
	{
		public int DodgeValue { get; private set; }

		public DodgeStatusEffect(StatusEffectDefn defn) : base(defn)
		{
			this.DodgeValue = 0;
		}

		/// <summary>
		/// A null update keeps the previous count, and base.UpdateState is not called; otherwise
		/// DodgeValue is replaced by the "value" int.
		/// </summary>
		protected override void UpdateState(ISFSObject obj)
		{
			if (obj == null)
			{
				return;
			}

			this.DodgeValue = obj.GetInt("value");
		}
	}
}
