/*
 * Cutscene action that reports an assigned MusicCondition as met or failed, chosen by
 * triggerConditionMet (met by default); with no condition assigned nothing is called.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;

[CutsceneItem ("Audio", "TriggerMusicCondition", new[] {CutsceneItemGenre.ActionItem})]
public class ActionTriggerMusicCondition : Action {
	[SerializeField]
	private MusicCondition musicCondition;
	[SerializeField]
	private bool triggerConditionMet = true;
	
	protected override void DoActionImpl(InteractionContext context)
	{
		//check if condition is set
		if(musicCondition != null)
		{
			if(triggerConditionMet)
			{
				musicCondition.TriggerConditionMet();
			}
			else
			{
				musicCondition.TriggerConditionFail();
			}
		}
	}
}
