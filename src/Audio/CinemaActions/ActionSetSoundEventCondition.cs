/*
 * Cutscene action that sets the conditionMet flag of an assigned SoundEventSwitchableCondition to
 * the configured value, true by default; with no condition assigned it does nothing.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;

[CutsceneItem ("Audio", "SetSoundEventCondition", new[] {CutsceneItemGenre.ActionItem})]
public class ActionSetSoundEventCondition : Action {
	[SerializeField]
	private SoundEventSwitchableCondition condition;
	[SerializeField]
	private bool setConditionMet = true;
	
	protected override void DoActionImpl(InteractionContext context)
	{
		//check if condition is set
		if(condition != null)
		{
			condition.conditionMet = setConditionMet;
		}
	}
}
