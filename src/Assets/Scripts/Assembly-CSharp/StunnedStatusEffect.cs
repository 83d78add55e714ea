namespace Battle
{
	/// <summary>
	///   Stunned combatants cannot move while the effect lasts
	/// </summary>
	public class StunnedStatusEffect : BaseStatusEffect
	{
		public StunnedStatusEffect(StatusEffectDefn defn) : base(defn)
		{
		}

		/// <summary>
		/// Blocks movement for every round the effect is present, whatever its parameters.
		/// </summary>
		public override bool CanCombatantMove()
		{
			return false;
		}
	}
}
