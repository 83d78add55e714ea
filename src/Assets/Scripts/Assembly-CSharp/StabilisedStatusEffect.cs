using System;
using SimpleJSON;
using Sfs2X.Entities.Data;

namespace Battle
{
	/// <summary>
	///   handler class for stabilised status effect used by Solar panel, 
	///   expert surgery, pink tentacle, forcefield and sparkly stench
	///   using attackTarget of dozer
	/// </summary>
	/// New status effect with following paramters 
	/// <paramref name="increaseSpecChance"> percentage of chance to do special action</paramref>
	/// <paramref name="round"> number of rounds left</paramref>
	/// <paramref name="value"> Value that is caluclated as level + 1 which can be used to improve the increaseSpecChance</paramref>
	/// <paramref name="targets"> Attack targets</paramref>
	public class StabilisedStatusEffect : BaseStatusEffect
	{
		public float SpecValue { get; private set; }

		public StabilisedStatusEffect(StatusEffectDefn defn) : base(defn)
		{
			// 0.05 is used until a server update supplies increaseSpecChance.
			this.SpecValue = 0.05f;
		}

		protected override void UpdateState(ISFSObject obj)
		{
			base.UpdateState(obj);

			if (obj == null)
			{
				return;
			}

			if (obj.ContainsKey("increaseSpecChance"))
			{
				this.SpecValue = obj.GetFloat("increaseSpecChance");
			}
		}

		public override SpinnerData OnPreProcessSpinner(SpinnerData data)
		{
			data = base.OnPreProcessSpinner(data);

			if (data == null)
				return null;

			// The chance grows with rounds left and is capped at 0.2. For example, 0.05 × 3 =
			// 0.15, while 0.05 × 5 = 0.25 becomes 0.2.
			float value = Math.Min(this.SpecValue * this.RoundsLeft, 0.2f);

			data.IncreaseSpecialChance(value, true);

			return data;
		}
	}
}
