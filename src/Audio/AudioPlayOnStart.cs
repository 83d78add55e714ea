/*
 * Queues its one sound group for loading, with critical or default priority, then waits until no
 * scene transition is in progress and plays the sound once on its own transform. When selected in
 * the editor it draws two wire spheres from the gizmo radii.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioPlayOnStart : InSceneAudio
{
    [Range(0, 1)]
    public float volume = 1;

    public float gizmosInnerRadius = 1;
    public float gizmosOuterRadius = 10;

    [SerializeField]
    private string audioName;
    [SerializeField]
    private bool isHighPriority;

    private IEnumerator Start()
    {
        var requestType = isHighPriority ? Requests.RequestType.SoundEffectBundleCritical : Requests.RequestType.SoundEffectBundleDefault;
        AudioService.Instance.SFX.AddListToSoundEffectsPool(GetSoundGroupNames(), requestType);

        // yield return 0 resumes on the next frame, so the transition flag is checked once per
        // frame until it clears.
        while (Transition.TransitionManager.IsTransitioning)
        {
            yield return 0;
        }

        PlayClip();
    }

    public override List<string> GetSoundGroupNames()
    {
        List<string> returnList = new List<string>();

        // An empty name yields an empty list, so nothing is queued for loading.
        if (!string.IsNullOrEmpty(audioName))
        {
            returnList.Add(audioName);
        }

        return returnList;
    }

    public void PlayClip()
    {
        AudioService.Instance.SFX.PlaySound(audioName, transform, volume, 0, true);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Vector3 p = this.transform.position;
        Gizmos.DrawWireSphere(p, gizmosInnerRadius);
        Gizmos.DrawWireSphere(p, gizmosOuterRadius);
    }
}
