using SimpleJSON;

namespace Battle
{
	/// <summary>
	///   handler class for Oily status effect used by Schrodinger, raindance
	///   using attackTarget of dozer
	/// </summary>
	/// New status effect with following paramters 
	/// <paramref name="targets"> AttackTarget used</paramref>
	/// <paramref name="round"> number of rounds left</paramref>
	public class OilyStatusEffect : BaseStatusEffect
	{
		public OilyStatusEffect(StatusEffectDefn defn) : base(defn)
		{
		}

		public override SpinnerData OnPreProcessSpinner(SpinnerData data)
		{
			data = base.OnPreProcessSpinner(data);

			if (data == null)
				return null;

			// The wedges are hidden for as long as the effect preprocesses the spinner.
			data.WedgeMode = SpinnerData.WedgeModeType.Hidden;

			return data;
		}
	}
}
