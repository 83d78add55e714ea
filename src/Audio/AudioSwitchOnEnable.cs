/*
 * Switches between two sounds when the object is enabled: after any scene transition it plays
 * clipToPlay and stops clipToStop on the target transform. With revertBackOnDisable, disabling
 * reverses the switch, replaying clipToStop and stopping clipToPlay. Only clipToPlay is queued for
 * loading, with critical or default priority.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioSwitchOnEnable : InSceneAudio
{
    [SerializeField]
    [Range(0,1)]
    private float volume = 1;

    [SerializeField]
    private string clipToPlay;
    [SerializeField]
    private string clipToStop;
    [SerializeField]
    private bool revertBackOnDisable;

    [SerializeField]
    private bool isHighPriority;

    [SerializeField]
    private Transform targetTransform;

    private void Awake()
    {
        var requestType = isHighPriority ? Requests.RequestType.SoundEffectBundleCritical : Requests.RequestType.SoundEffectBundleDefault;
        AudioService.Instance.SFX.AddListToSoundEffectsPool(GetSoundGroupNames(), requestType);
        // Awake runs before OnEnable, so the target falls back to this object before any switch
        // happens.
        if (targetTransform == null)
            targetTransform = transform;
    }

    public override List<string> GetSoundGroupNames()
    {
        List<string> returnList = new List<string>();

        if (!string.IsNullOrEmpty(clipToPlay))
        {
            returnList.Add(clipToPlay);
        }

        return returnList;
    }

    private void PlayClip(string clip)
    {
        AudioService.Instance.SFX.PlaySound(clip, targetTransform, volume, 0);
    }
    private void StopClip(string clip)
    {
        AudioService.Instance.SFX.StopSoundOnTransform(clip, targetTransform);
    }

    private void OnEnable()
    {
        StartCoroutine(OnEnableCoroutine());
    }

    private IEnumerator OnEnableCoroutine()
    {
        // Waiting one frame at a time means that a re-enable during a transition holds back the
        // switch until the transition has finished.
        while (Transition.TransitionManager.IsTransitioning)
        {
            yield return 0;
        }

        if (!string.IsNullOrEmpty(clipToPlay))
        {
            PlayClip(clipToPlay);
        }

        if (!string.IsNullOrEmpty(clipToStop))
        {
            StopClip(clipToStop);
        }
    }

    private void OnDisable()
    {
        // Skips the revert when no audio service exists, so Instance is not touched in that case.
        if (!AudioService.IsCreated)
        {
            return;
        }

        if (revertBackOnDisable)
        {
            if (!string.IsNullOrEmpty(clipToStop))
            {
                PlayClip(clipToStop);
            }

            if (!string.IsNullOrEmpty(clipToPlay))
            {
                StopClip(clipToPlay);
            }
        }
    }
}
