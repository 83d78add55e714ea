/*
 * Preloads a list of sound groups into the effects pool once, either in Awake by default or in
 * Start when loadOnAwake is off. The Start path runs after the Awake calls of objects loaded with
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioBucket : MonoBehaviour
{
    public List<string> soundGroupNames = new List<string>();
    [SerializeField]
    private bool loadOnAwake = true;

    private void Awake()
    {
        if (!this.loadOnAwake)
            return;
        AudioService.Instance.SFX.AddListToSoundEffectsPool(this.soundGroupNames, Requests.RequestType.SoundEffectBundleDefault);
    }

    private void Start()
    {
        if (this.loadOnAwake)
            return;
        AudioService.Instance.SFX.AddListToSoundEffectsPool(this.soundGroupNames, Requests.RequestType.SoundEffectBundleDefault);
    }
}
