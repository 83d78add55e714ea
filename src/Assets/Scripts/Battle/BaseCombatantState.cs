/*
 * Holds the client's copy of one battle combatant's server state: identity, health, a history of
 * move records, and the lists of active and expired status effects. Update reads an ISFSObject
 * from the server. Only an UpdateType.All pass touches the move history and the status-effect
 * lists, and those lists are rebuilt from scratch each time rather than merged. Subclasses set the
 * protected properties and may extend Update. GetMove looks up the recorded move for a round, and
 * TraceStatusEffects logs both lists.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text;
using Sfs2X.Entities.Data;

namespace Battle
{
	public abstract class BaseCombatantState
	{
		public enum UpdateType
		{
			All,
			HealthOnly
		}

		/// <summary>
		/// A combatant keeps this id until a subclass assigns a real one, and IsValid tests against
		/// it.
		/// </summary>
		public const int InvalidId = -1;

		protected const string CombatantIdKey = "id";
		protected const string CurHpKey = "curHp";
		protected const string MaxHpKey = "maxHp";

		public int CombatantId
		{
			get;
			protected set;
		}

		public string Name
		{
			get;
			protected set;
		}

		public int CurrentHealth
		{
			get;
			protected set;
		}

		public int MaxHealth
		{
			get;
			protected set;
		}

		public IEnumerable<BaseStatusEffect> ActiveStatusEffects
		{
			get { return activeStatusEffects; }
		}

		public IEnumerable<BaseStatusEffect> ExpiredStatusEffects
		{
			get { return expiredStatusEffects; }
		}

		/// <summary>
		/// Keyed by MoveRecordId, so a move arriving again with the same id overwrites the earlier
		/// record instead of adding a second one.
		/// </summary>
		private Dictionary<MoveRecordId, MoveRecord> moveHistory;
		private List<BaseStatusEffect> activeStatusEffects;
		private List<BaseStatusEffect> expiredStatusEffects;

		protected BaseCombatantState()
		{
			CombatantId = InvalidId;
			Name = "???";
			moveHistory = new Dictionary<MoveRecordId, MoveRecord>();
			activeStatusEffects = new List<BaseStatusEffect>();
			expiredStatusEffects = new List<BaseStatusEffect>();
		}

		public bool IsValid
		{
			get { return CombatantId != InvalidId; }
		}

		/// <summary>
		/// Returns false on a null object. With UpdateType.All it returns true even when neither
		/// status array is present, because both lists are still cleared. With HealthOnly this base
		/// version changes nothing and returns false.
		/// </summary>
		public virtual bool Update(ISFSObject obj, UpdateType updateType)
		{
			if (obj == null)
			{
				return false;
			}

			bool updated = false;

			// Only do full updates for the passes at the start of the round
			if (updateType == UpdateType.All && obj.ContainsKey("move"))
			{
				MoveRecordId moveId;
				var moveObj = obj.GetSFSObject("move");
				if (MoveRecord.TryGetId(moveObj, out moveId))
				{
					moveHistory[moveId] = MoveRecord.FromSFSObject(moveObj);
					updated = true;
				}
			}

			// Only do full updates for the passes at the start of the round
			if (updateType == UpdateType.All)
			{
				// our refreshed active status effects, aka reset all
				var sefArray = obj.GetSFSArray("actSefs");
				// Cleared before reading, so a missing or empty "actSefs" array leaves no active
				// effects. Entries that FromSFSObject turns into null are dropped.
				activeStatusEffects.Clear();
				updated = true;

				if (sefArray != null && sefArray.Count > 0)
				{
					for (int i = 0; i < sefArray.Count; i++)
					{
						var sefObj = sefArray.GetSFSObject(i);
						var sef = BaseStatusEffect.FromSFSObject(sefObj);

						if (sef != null)
						{
							activeStatusEffects.Add(sef);
						}
					}
				}

				// our expired status effects
				expiredStatusEffects.Clear();
				sefArray = obj.GetSFSArray("expSefs");

				if (sefArray != null && sefArray.Count > 0)
				{
					for (int i = 0; i < sefArray.Count; i++)
					{
						var sefObj = sefArray.GetSFSObject(i);
						var sef = BaseStatusEffect.FromSFSObject(sefObj);

						if (sef != null)
						{
							expiredStatusEffects.Add(sef);
						}
					}
				}
			}

			return updated;
		}

		/// <summary>
		/// Scans linearly and returns the first record whose id carries the given round, or null if
		/// there is none. With two records for one round, dictionary enumeration order decides
		/// which is returned.
		/// </summary>
		public MoveRecord GetMove(int roundId)
		{
			foreach (var kvp in moveHistory)
			{
				if (kvp.Key.RoundId == roundId)
				{
					return kvp.Value;
				}
			}

			return null;
		}

		public void TraceStatusEffects()
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine();
			builder.AppendLine("Active:");
			foreach (var sef in activeStatusEffects)
			{
				builder.AppendFormat("\t{0}:{1}\n", sef.Type, sef.RoundsLeft);
			}
			builder.AppendLine("Expired:");
			foreach (var sef in expiredStatusEffects)
			{
				builder.AppendFormat("\t{0}:{1}\n", sef.Type, sef.RoundsLeft);
			}
			Debug.Log("[Combatant] Status effect trace: " + builder);
		}
	}
}
