using SimpleJSON;
using Sfs2X.Entities.Data;

namespace Battle
{
	/// <summary>
	///   Handler for frozen status effect used primarily by frozen nitro, cryoblast
	///   using attackTarget of dozer
	/// </summary>
	/// New status effect with following paramters 
	/// <paramref name="round"> number of rounds left the effect should exists for</paramref>
	/// <paramref name="value"> value caluclated as the level of effect plus one. DecreaseSpecialChance should use this as multiplier</paramref>
	/// <paramref name="decreaseSpecialChance"> percentage of chance to hit special action</paramref>
	public class FrozenStatusEffect : BaseStatusEffect
	{
		private const string CheckForKey = "decreaseSpecialChance";

		public float SpecialDecreaseValue { get; private set; }

		public FrozenStatusEffect(StatusEffectDefn defn) : base(defn)
		{
			// 0.15 is used until a server update supplies decreaseSpecialChance. It is three times
			// the cold default.
			this.SpecialDecreaseValue = 0.15f;
		}

		protected override void UpdateState(ISFSObject obj)
		{
			base.UpdateState(obj);

			if (obj == null)
			{
				return;
			}

			if (obj.ContainsKey(CheckForKey))
			{
				this.SpecialDecreaseValue = obj.GetFloat(CheckForKey);
			}
		}

		/// <summary>
		/// This is a flat decrease that does not scale with rounds left. A null from the base
		/// preprocessing skips it.
		/// </summary>
		public override SpinnerData OnPreProcessSpinner(SpinnerData data)
		{
			data = base.OnPreProcessSpinner(data);

			if (data == null)
				return null;

			data.DecreaseSpecialChance(this.SpecialDecreaseValue);

			return data;
		}
	}
}
