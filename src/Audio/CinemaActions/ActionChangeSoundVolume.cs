/*
 * Cutscene action that sets the volume of a named SFX sound group, from 0 to 1; a null or empty
 * group name makes it do nothing.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;

[CutsceneItem ("Audio", "ChangeSoundVolume", new[] {CutsceneItemGenre.ActionItem})]	
public class ActionChangeSoundVolume : Action {
	[SerializeField][Range(0f, 1f)]
	private float volume = 1f;
	[SerializeField]
	private string soundGroup;

	protected override void DoActionImpl(InteractionContext context)
	{
		if(!string.IsNullOrEmpty(soundGroup))
		{
			AudioService.Instance.SFX.ChangeVolumeOfSound(soundGroup, volume);
		}
	}
}
