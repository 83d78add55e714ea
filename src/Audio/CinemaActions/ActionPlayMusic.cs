/*
 * Cutscene action that reports the MusicCondition on its own game object as met; PreAction caches
 * that component and DoActionImpl triggers it.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;
[RequireComponent(typeof(MusicPlaylist))]
[RequireComponent(typeof(MusicCondition))]
[CutsceneItem ("Audio", "PlayMusic", new[] {CutsceneItemGenre.ActionItem})]
public class ActionPlayMusic : Action {

	MusicCondition condition;
	protected override void PreAction()
	{
		condition = GetComponent<MusicCondition>();
	}
	
	protected override void DoActionImpl(InteractionContext context)
	{
		condition.TriggerConditionMet();
	}
}
