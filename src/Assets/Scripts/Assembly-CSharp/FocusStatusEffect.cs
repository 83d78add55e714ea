namespace Battle
{
	/// <summary>
	///   Handler for Focused effect based spinner
	///   primarily used with Shocked Sprocket Handler at the moment
	/// </summary>
	public class FocusStatusEffect : BaseStatusEffect
	{
		public FocusStatusEffect(StatusEffectDefn defn) : base(defn)
		{
		}

		public override SpinnerData OnPreProcessSpinner(SpinnerData data)
		{
			data = base.OnPreProcessSpinner(data);

			if (data == null)
				return null;

			// The spinner runs at 60% speed, so a speed of 10 becomes 6.
			data.Speed = data.Speed * 0.6f;

			return data;
		}
	}
}
