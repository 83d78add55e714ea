/*
 * Plays one sound group on the target transform while the player is inside this object's trigger.
 * It stops the sound when the player leaves or the component is disabled. soundEnabled records
 * whether this component started the sound. OnTriggerStay therefore restarts the sound only when
 * it is off, e.g. after a re-enable while the player is already inside.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class AudioSwitchOnPlayerProximity : InSceneAudio
{
    [Range(0,1)]
    [SerializeField]
    private float volume = 1;

    [SerializeField]
    private string soundGroup;

    [SerializeField]
    private Transform targetTransform;

    private bool soundEnabled;

    private void Awake()
    {
        AudioService.Instance.SFX.AddListToSoundEffectsPool(GetSoundGroupNames(), Requests.RequestType.SoundEffectBundleDefault);

        if (targetTransform == null)
            targetTransform = transform;
    }

    public override List<string> GetSoundGroupNames()
    {
        List<string> returnList = new List<string>();

        if (!string.IsNullOrEmpty(soundGroup))
        {
            returnList.Add(soundGroup);
        }

        return returnList;
    }

    private void OnTriggerStay(Collider other)
    {
        if (soundEnabled)
            return;

        if (IsPlayer(other))
        {
            PlaySound();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (IsPlayer(other))
        {
            PlaySound();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Any player collider leaving stops the sound even if another player collider is still
        // inside; OnTriggerStay for the remaining collider then restarts it on a later physics
        // step.
        if (IsPlayer(other))
        {
            StopSound();
        }
    }

    private void OnEnable()
    {
        soundEnabled = false;
    }

    private void OnDisable()
    {
        if (AudioService.IsCreated)
        {
            StopSound();
        }
    }
    private bool IsPlayer(Collider other)
    {
        // The collider counts as the player when the root object owning it is tagged as the player
        if (other.transform.root.gameObject.CompareTag("Player"))
            return true;
        return false;
    }

    private void PlaySound()
    {
        AudioService.Instance.SFX.PlaySound(soundGroup, targetTransform, volume, 0);
        soundEnabled = true;
    }

    private void StopSound()
    {
        AudioService.Instance.SFX.StopSoundOnTransform(soundGroup, targetTransform);
        soundEnabled = false;
    }
}
