using SimpleJSON;

namespace Battle
{
	/// <summary>
	///   Dizzy status effect handler class currently used by 
	///   Regal Dizzi and Williams
	/// </summary>
	/// New status effect with following paramters 
	/// <paramref name="targets"> AttackTarget used </paramref>
	/// <paramref name="round"> number of rounds left in battle after this activation</paramref>
	/// <paramref name="value"> multiplier value for level of zig. Can be used for handmode calculations</paramref>
	public class DizzyStatusEffect : BaseStatusEffect
	{
		public DizzyStatusEffect(StatusEffectDefn defn) : base(defn)
		{
		}

		/// <summary>
		/// This forces PingPong hand mode, replacing whatever hand mode the base preprocessing
		/// left. A null from the base skips it.
		/// </summary>
		public override SpinnerData OnPreProcessSpinner(SpinnerData data)
		{
			data = base.OnPreProcessSpinner(data);

			if (data == null)
				return null;

			data.HandMode = SpinnerData.HandModeType.PingPong;

			return data;
		}
	}
}
