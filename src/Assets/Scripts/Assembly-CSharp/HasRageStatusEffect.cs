using SimpleJSON;
using Sfs2X.Entities.Data;

namespace Battle
{
	/// <summary>
	///   Minion that has ever used rage in the past is given boost in spinner
	///   using attackTarget of dozer
	/// </summary>
	/// New status effect with following paramters 
	/// <paramref name="round"> number of rounds left</paramref>
	/// <paramref name="value"> 1 if minion had used rage in the past</paramref>
	public class HasRageStatusEffect : BaseStatusEffect
	{
		public bool HasRage { get; private set; }

		public HasRageStatusEffect(StatusEffectDefn defn) : base(defn)
		{
			this.HasRage = false;
		}

		protected override void UpdateState(ISFSObject obj)
		{
			if (obj == null)
			{
				return;
			}

			// Any positive "value" counts as rage, and zero or a negative value clears it. A null
			// update keeps the previous flag.
			this.HasRage = obj.GetInt("value") > 0 ? true : false;
		}
	}
}
