/*
 * Cutscene action that sets the pitch of a named SFX sound group, between -3 and 3; a null or
 * empty group name makes it do nothing.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;

[CutsceneItem ("Audio", "ChangeSoundPitch", new[] {CutsceneItemGenre.ActionItem})]	
public class ActionChangeSoundPitch : Action {
	[SerializeField][Range(-3f, 3f)]
	private float pitch = 1f;
	[SerializeField]
	private string soundGroup;

	protected override void DoActionImpl(InteractionContext context)
	{
		if(!string.IsNullOrEmpty(soundGroup))
		{
			AudioService.Instance.SFX.ChangePitchOfSound(soundGroup, pitch);
		}
	}
}
