/*
 * Switches the serialized DisplayWithAether to its Transition status and plays a sound group at
 * its transform.
 */
using InteractionSystem.Actions;
using UnityEngine;

public class ActionDreamweaverTransition : InteractionSystem.Actions.Action {

	[SerializeField]
	private DisplayWithAether dreamweaver;
	private const string soundGroup = "SND_General_Dreamweave";

	/// <summary>
	/// Pools the sound group as a default sound-effect bundle; DoActionImpl later plays that same
	/// group.
	/// </summary>
	protected override void PreAction ()
	{
		AudioService.Instance.SFX.AddToSoundEffectsPool (soundGroup, Requests.RequestType.SoundEffectBundleDefault);
	}

	protected override void DoActionImpl (InteractionContext context = null)
	{
		dreamweaver.UpdateStatus (DisplayWithAether.DWStatus.Transition);
		AudioService.Instance.SFX.PlaySound (soundGroup, dreamweaver.gameObject.transform, 1f, 0f, true);
	}
}
