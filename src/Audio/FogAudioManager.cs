using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FogAudioManager : MonoBehaviour
{
    [Serializable]
    public class FogAudioEffectSetting
    {
        [Range(0, 1)] public float minFogLevel;
        [Range(0, 1)] public float maxFogLevel;
        [Range(0, 1)] public float Volume;
    }

    [SerializeField]
    private string fogAudioClip = "SND_General_Fog";
    [SerializeField]
    private float targetChangeTime = 3f;

    [SerializeField] private List<FogAudioEffectSetting> fogAudioEffectSettings;

    private bool fogAudioInitialisedForScene;
    private FogAudioEffectSetting currentSetting;

    private void Start()
    {
        StartCoroutine(InitialiseFogAudioForScene());
    }

    private IEnumerator InitialiseFogAudioForScene()
    {
        fogAudioInitialisedForScene = false;

        AudioService.Instance.SFX.AddToSoundEffectsPool(fogAudioClip, Requests.RequestType.SoundEffectBundleDefault);

        // Polls every 0.2 s until the room logic is ready and has a fog controller to subscribe
        // to.
        while (ExplorableRoomLogic.instance == null || ExplorableRoomLogic.instance.IsReady == false || ExplorableRoomLogic.instance.fogController == null)
        {
            yield return new WaitForSeconds(0.2f);
        }

        ExplorableRoomLogic.instance.fogController.onFoglevelChange += OnFogLevelChange;

        // Set before the first call, because OnFogLevelChange ignores everything until this flag
        // is true.
        fogAudioInitialisedForScene = true;
        OnFogLevelChange(ExplorableRoomLogic.instance.fogController.fogLevel);
    }

    private FogAudioEffectSetting GetFogAudioEffectSettingsForFogLevel(float fogLevel)
    {
        foreach (FogAudioEffectSetting setting in fogAudioEffectSettings)
        {
            // The first matching entry in list order wins. Ranges run from min up to but not
            // including max, except that a max of 1 also includes 1. For example, with entries
            // 0-0.5 and 0.5-1, a level of 0.5 picks the second entry and so does a level of 1.
            if ((setting.maxFogLevel > fogLevel || setting.maxFogLevel == 1) && setting.minFogLevel <= fogLevel)
            {
                return setting;
            }
        }
        
        // Something hasn't been set up correctly
        return null;
    }

    private void OnFogLevelChange(float fogLevel)
    {
        if (fogAudioInitialisedForScene == false)
        {
            return;
        }

        // Early exit - we have no current fog audio levels and not yet initialised the fog for this scene
        if (currentSetting == null)
        {
            // If no entry covers the level, currentSetting stays null and the next change takes
            // this branch again.
            currentSetting = GetFogAudioEffectSettingsForFogLevel(fogLevel);

            // Play fog clip if new setting volume isn't zero
            if (currentSetting != null && currentSetting.Volume > 0)
            {
                AudioService.Instance.SFX.PlaySound(fogAudioClip, transform, currentSetting.Volume);
            }

            return;
        }

        // We're changing fog level, if volume levels are different, change the volume to the new setting
        FogAudioEffectSetting newSetting = GetFogAudioEffectSettingsForFogLevel(fogLevel);

        // Make sure it's a new setting
        if (newSetting != null && newSetting != currentSetting)
        {
            // Start the sound if it was silent, otherwise change its volume
            if (currentSetting.Volume == 0 && newSetting.Volume > 0)
            {
                // A setting with volume 0 never started the clip, so it has to be started here
                // rather than changed.
                AudioService.Instance.SFX.PlaySound(fogAudioClip, transform, newSetting.Volume);
            }
            else
            {
                // Handles every other change, including a drop to volume 0, so the clip is
                // silenced rather than stopped.
                AudioService.Instance.SFX.ChangeVolumeOfSound(fogAudioClip, newSetting.Volume);
            }

            currentSetting = newSetting;
        }
    }

    private void OnDestroy()
    {
        // Unity's bool conversion treats destroyed objects as absent, so nothing is unsubscribed
        // from a room that has been torn down.
        if (ExplorableRoomLogic.instance && ExplorableRoomLogic.instance.fogController)
        {
            ExplorableRoomLogic.instance.fogController.onFoglevelChange -= OnFogLevelChange;
        }
    }
}
