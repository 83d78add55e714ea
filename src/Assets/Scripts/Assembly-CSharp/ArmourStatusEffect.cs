using SimpleJSON;
using Sfs2X.Entities.Data;

namespace Battle
{
	/// <summary>
	///   Minion now has armour, leads to reducing damage received by items
	///   using attackTarget of dozer
	/// </summary>
	/// New status effect with following paramters 
	/// <paramref name="round"> number of rounds left</paramref>
	/// <paramref name="value"> percentage of damage to be nullyfied</paramref>
	public class ArmourStatusEffect : BaseStatusEffect
	{
		public int ArmourValue { get; private set; }

		public ArmourStatusEffect(StatusEffectDefn defn) : base(defn)
		{
			this.ArmourValue = 0;
		}

		/// <summary>
		/// A null update keeps the previous armour value, and base.UpdateState is not called here;
		/// otherwise ArmourValue is replaced by the "value" int.
		/// </summary>
		protected override void UpdateState(ISFSObject obj)
		{
			if (obj == null)
			{
				return;
			}

			this.ArmourValue = obj.GetInt("value");
		}
	}
}
