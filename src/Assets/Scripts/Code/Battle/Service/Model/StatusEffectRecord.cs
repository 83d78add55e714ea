/*
 * Describes one combatant's status effect as sent by the server: the combatant id, the effect
 * itself, and the effect types that were activated and removed. FromSFSObject builds it from the
 * "id", "sef", "actsefs" and "remsefs" keys. The two type lists are never null and are empty when
 * their keys are missing.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace Battle
{
	public class StatusEffectRecord
	{
		public readonly int CombatantId;
		public readonly BaseStatusEffect StatusEffect;
		public readonly IEnumerable<StatusEffectType> ActivatedStatusEffects;
		public readonly IEnumerable<StatusEffectType> RemovedStatusEffects;
		/// <summary>
		/// The only mutable member; it starts false and is left to callers to set.
		/// </summary>
		public bool IsMarkedAsUsed { get; set; }

		private StatusEffectRecord(int combatantId, BaseStatusEffect statusEffect, IEnumerable<StatusEffectType> activatedStatusEffects, IEnumerable<StatusEffectType> removedStatusEffects)
		{
			IsMarkedAsUsed = false;
			CombatantId = combatantId;
			StatusEffect = statusEffect;
			// Null lists become empty ones so callers can enumerate without null checks.
			ActivatedStatusEffects = activatedStatusEffects ?? new List<StatusEffectType>();
			RemovedStatusEffects = removedStatusEffects ?? new List<StatusEffectType>();
		}

		/// <summary>
		/// Returns null for a null object. Each entry of "actsefs" and "remsefs" is read as a
		/// string and parsed into a StatusEffectType, keeping array order.
		/// </summary>
		public static StatusEffectRecord FromSFSObject(ISFSObject obj)
		{
			if (obj == null)
			{
				return null;
			}

			List<StatusEffectType> activatedStatusEffects = new List<StatusEffectType>();
			List<StatusEffectType> removedStatusEffects = new List<StatusEffectType>();

			if (obj.ContainsKey("actsefs"))
			{
				ISFSArray activatedSefArray = obj.GetSFSArray("actsefs");
				for (int i = 0; i < activatedSefArray.Count; i++)
				{
					StatusEffectType activeStatusEffectType = activatedSefArray.GetUtfString(i).ParseEnum<StatusEffectType>();
					activatedStatusEffects.Add(activeStatusEffectType);
				}
			}

			if (obj.ContainsKey("remsefs"))
			{
				ISFSArray removedSefArray = obj.GetSFSArray("remsefs");
				for (int i = 0; i < removedSefArray.Count; i++)
				{
					StatusEffectType removeStatusEffectType = removedSefArray.GetUtfString(i).ParseEnum<StatusEffectType>();
					removedStatusEffects.Add(removeStatusEffectType);
				}
			}

			return new StatusEffectRecord(
				obj.GetInt("id"),
				BaseStatusEffect.FromSFSObject(obj.GetSFSObject("sef")),
				activatedStatusEffects,
				removedStatusEffects);
		}
	}
}
