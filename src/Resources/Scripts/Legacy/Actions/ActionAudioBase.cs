/*
 * Base for audio actions: in play mode, PreAction preloads the names from GetSoundGroupNames into
 * the SFX pool, and the default override logs a message and returns an empty list.
 */
using System.Collections.Generic;
using InteractionSystem.Actions;
using Requests;
using UnityEngine;

public abstract class ActionAudioBase : Action
{
    protected override void PreAction()
    {
        if (Application.isPlaying)
        {
			AudioService.Instance.SFX.AddListToSoundEffectsPool(GetSoundGroupNames(), RequestType.SoundEffectBundleDefault);
        }
    }
	
	public virtual List<string> GetSoundGroupNames()
	{
		Debug.Log("GetSoundNames was not overridden. Empty string list will be returned.");
		return new List<string>();
	}
}
