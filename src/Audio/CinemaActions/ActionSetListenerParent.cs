/*
 * Cutscene action that stores target as the room logic's listener parent override, a null target
 * included.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;

[CutsceneItem("Audio", "SetListenerParent", new[] {CutsceneItemGenre.ActionItem})]
public class ActionSetListenerParent : Action {

	public Transform target;
	
	protected override void DoActionImpl(InteractionContext context)
	{
		ExplorableRoomLogic.instance.listenerParentOverride = target;
	}
}
