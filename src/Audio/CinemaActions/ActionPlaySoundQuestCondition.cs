/*
 * Cutscene action that plays at most one sound from an ordered list of entries, each gated by a
 * quest having started or completed. DoActionImpl walks the list in order and plays the first
 * entry that has no quest key or whose quest check passes. GetSoundGroupNames hands every
 * non-empty sound key to the base class, whatever its condition, so all of them can be pooled
 * ahead of time.
 */
using System;
using System.Collections.Generic;
using CinemaDirector;
using InteractionSystem.Actions;
using UnityEngine;

[CutsceneItem ("Audio", "PlaySoundQuestCondition", new[] {CutsceneItemGenre.ActionItem})]
public class ActionPlaySoundQuestCondition : ActionAudioBase {

	[SerializeField]
	private List<SoundQuestCondition> soundQuestConditions = new List<SoundQuestCondition>();
	[Serializable]
	public class SoundQuestCondition
	{
		public Transform target;
		public enum ConditionType { QuestStarted, QuestCompleted };
		public ConditionType conditionType = ConditionType.QuestStarted;
		public string soundKey = "";
		[Range (0.0f, 1f)]
		public float volumeMultiplier = 1f;
		public string questKey = "";
	}
	
	
	private bool isDone;

	protected override void DoActionImpl(InteractionContext context)
	{
		isDone = false;
		
		// The first passing entry ends the search even when its sound key is empty, so later
		// entries never play.
		foreach(var s in soundQuestConditions)
		{
			//is quest not set to a key OR conditions are met?
			if (string.IsNullOrEmpty(s.questKey)
			    | QuestConditionMet(s))
			{
				//if so, play and stop checking
				PlaySound(s);
				break;
			}
		}
		
		isDone = true;
	}

	private void PlaySound(SoundQuestCondition s)
	{
		//is sound set to a key?
		if (s != null && !string.IsNullOrEmpty(s.soundKey))
		{
			// An unassigned target falls back to this action's own transform.
			AudioService.Instance.SFX.PlaySound(s.soundKey, s.target == null ? transform : s.target, s.volumeMultiplier);
		}
	}

	private bool QuestConditionMet(SoundQuestCondition s)
	{
		if (s.conditionType == SoundQuestCondition.ConditionType.QuestCompleted)
		{
			return ConditionManager.Instance.IsQuestComplete(s.questKey);
		}
		
		if (s.conditionType == SoundQuestCondition.ConditionType.QuestStarted)
		{
			return ConditionManager.Instance.IsQuestStarted(s.questKey);
		}
		
		return false;
	}
	
	public override List<string> GetSoundGroupNames()
	{
		var list = new List<string>();
		foreach(var s in soundQuestConditions)
		{
			if (!string.IsNullOrEmpty(s.soundKey))
			{
				list.Add(s.soundKey);
			}
		}
		
		return list;
	}
	
	public override bool IsFinished { get { return isDone; } }
}
