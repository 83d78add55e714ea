using System;
using SimpleJSON;
using Sfs2X.Entities.Data;

namespace Battle
{
	/// <summary>
	///   handler class for Confused status effect used by Grid Thug and Thugworks
	///   using attackTarget of dozer
	/// </summary>
	/// New status effect with following paramters 
	/// <paramref name="targets"> AttackTarget array has been used </paramref>
	/// <paramref name="round"> number of rounds left in battle that effect should be valid for</paramref>
	/// <paramref name="value"> value is a factor that should be multipled to int of level of effect to calculate total miss chance</paramref>
	/// <paramref name="increasedMissChance"> percentage of miss being applied on the spinner </paramref>
	public class ConfusedStatusEffect : BaseStatusEffect
	{
		public float MissValue { get; private set; }

		public ConfusedStatusEffect(StatusEffectDefn defn) : base(defn)
		{
			// 0.12 is used until a server update supplies increasedMissChance.
			this.MissValue = 0.12f;
		}

		protected override void UpdateState(ISFSObject obj)
		{
			base.UpdateState(obj);

			if (obj == null)
			{
				return;
			}

			if (obj.ContainsKey("increasedMissChance"))
			{
				this.MissValue = obj.GetFloat("increasedMissChance");
			}
		}

		public override SpinnerData OnPreProcessSpinner(SpinnerData data)
		{
			data = base.OnPreProcessSpinner(data);

			if (data == null)
				return null;

			// The miss chance grows with rounds left and is capped at 0.7. For example, 0.12 × 3 =
			// 0.36, while 0.12 × 6 = 0.72 becomes 0.7.
			float value = Math.Min(this.MissValue * this.RoundsLeft, 0.7f);

			data.IncreaseMissChance(value);

			return data;
		}
	}
}
