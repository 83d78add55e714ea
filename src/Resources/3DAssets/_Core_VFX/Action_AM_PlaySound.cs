/*
 * Cutscene action that plays one sound, chosen by soundType, either as a UI audio clip or as a
 * sound group placed at a target transform. isDone is cleared and set within the same call, so the
 * action reports finished right after starting playback.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;
using System.Collections.Generic;

[CutsceneItem ("Audio", "AM_PlaySound", new[] {CutsceneItemGenre.ActionItem})]
public class Action_AM_PlaySound : ActionAudioBase {
	
	private bool isDone;
	
	public Transform target;
	
	public float volumeMultiplier = 1f;
	public string soundName = "";
    [SerializeField]
    private SoundType soundType;

    private enum SoundType { SoundGroup, UIAudioClip };

	protected override void DoActionImpl(InteractionContext context)
	{
		isDone = false;

        // UI clips ignore target and volumeMultiplier.
        if(soundType == SoundType.UIAudioClip)
        {
            AudioService.Instance.UI.PlayUIAudio(soundName);
        }
        else
        {
            //empty target? assign to 'self'
            if (target == null)
            {
                // The fallback is written back into target, so later runs keep using this
                // transform.
                target = transform;
            }

            AudioService.Instance.SFX.PlaySound(soundName, target, volumeMultiplier);
        }

        isDone = true;
	}
    
    public override List<string> GetSoundGroupNames()
    {
        List<string> list = new List<string>();
        // Only sound groups are reported for pooling; UI clip names are left out.
        if (soundType == SoundType.SoundGroup)
        {
            list.Add(soundName);
        }
        return list;
    }
    
    public override bool IsFinished { get { return isDone; } }
	
	public override string ValidityErrors
	{
		get
		{
			var errors = "";
			errors += base.ValidityErrors;
			if(string.IsNullOrEmpty(soundName))
			{
				errors += "\n[Sound Name] is not set to a string value.";
			}
			return errors;
		}
	}
}
