/*
 * Groups the status effect records of one effect type by combatant id, as parsed from a server
 * object with a "key" type name and a "recs" array.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace Battle
{
	public class StatusEffectRecordCollection
	{
		public readonly StatusEffectType Type;
		public IEnumerable<StatusEffectRecord> Records { get { return records.Values; } }

		private Dictionary<int, StatusEffectRecord> records;

		private StatusEffectRecordCollection(StatusEffectType type, Dictionary<int, StatusEffectRecord> records)
		{
			Type = type;
			this.records = records ?? new Dictionary<int, StatusEffectRecord>();
		}

		/// <summary>
		/// Returns null when the combatant has no record.
		/// </summary>
		public StatusEffectRecord GetForCombatant(int combatantId)
		{
			if (!records.ContainsKey(combatantId))
			{
				return null;
			}
			else
			{
				return records[combatantId];
			}
		}

		/// <summary>
		/// A missing "recs" array yields an empty collection. Records carrying
		/// BaseCombatantState.InvalidId are dropped. When two records share a combatant id, the
		/// later one in the array replaces the earlier.
		/// </summary>
		public static StatusEffectRecordCollection FromSFSObject(ISFSObject obj)
		{
			if (obj == null)
			{
				return null;
			}
			ISFSArray recordsArray = obj.GetSFSArray("recs");

			Dictionary<int, StatusEffectRecord> recordsDict = new Dictionary<int, StatusEffectRecord>();
			if (recordsArray != null)
			{
				for (int i = 0; i < recordsArray.Count; i++)
				{
					StatusEffectRecord record = StatusEffectRecord.FromSFSObject(recordsArray.GetSFSObject(i));

					// Skip old, bad data.
					if (record.CombatantId == BaseCombatantState.InvalidId)
					{
						continue;
					}

					recordsDict[record.CombatantId] = record;
				}
			}
			return new StatusEffectRecordCollection(obj.GetUtfString("key").ParseEnum<StatusEffectType>(), recordsDict);
		}
	}
}
