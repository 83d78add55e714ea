/*
 * Turns the sibling AudioPlayProcedural loop on while the room's fog level lies within minFog to
 * maxFog, inclusive, and off when it leaves that range. It waits for the room and its fog
 * controller, subscribes to fog changes and checks the current level once. enteredFogRange makes
 * start and stop fire only when the level crosses the range boundary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioPlayProcedural))]
public class FogAudioTriggerProc : MonoBehaviour
{
    public float minFog;
    public float maxFog = 1;

    [SerializeField]
    private bool cutOffCurrentlyPlayingSoundsOnStop;

    private bool enteredFogRange;
    private bool readyToPlay;

    private AudioPlayProcedural audioPlayProcedural;

    private void Awake()
    {
        audioPlayProcedural = GetComponent<AudioPlayProcedural>();
    }

    private void Start()
    {
        StartCoroutine(WaitForFog());
    }

    private IEnumerator WaitForFog()
    {
        while (ExplorableRoomLogic.instance == null || ExplorableRoomLogic.instance.IsReady == false || ExplorableRoomLogic.instance.fogController == null)
        {
            yield return 0;
        }

        yield return 0;

        ExplorableRoomLogic.instance.fogController.onFoglevelChange += FoglevelChanged;
        FoglevelChanged(ExplorableRoomLogic.instance.fogController.fogLevel);

        readyToPlay = true;
    }

    private void FoglevelChanged(float newFogLevel)
    {
        if (newFogLevel >= minFog && newFogLevel <= maxFog)
        {
            // e.g. with a range of 0.2 to 0.6, going from 0.1 to 0.3 starts playback, while going
            // from 0.3 to 0.5 does nothing.
            if (enteredFogRange == false)
            {
                TriggerStartPlaying();
                enteredFogRange = true;
            }
        }
        else
        {
            if (enteredFogRange)
            {
                TriggerStopPlaying();
                enteredFogRange = false;
            }
        }
    }

    private void TriggerStartPlaying()
    {
        audioPlayProcedural.StartPlaying();
    }

    private void TriggerStopPlaying()
    {
        audioPlayProcedural.StopPlaying(cutOffCurrentlyPlayingSoundsOnStop);
    }

    private void OnEnable()
    {
        // After setup, a re-enable checks the current level again, because OnDisable stopped
        // playback and cleared enteredFogRange.
        if (readyToPlay)
        {
            FoglevelChanged(ExplorableRoomLogic.instance.fogController.fogLevel);
        }
    }

    private void OnDisable()
    {
        if (AudioService.IsCreated)
        {
            TriggerStopPlaying();
            enteredFogRange = false;
        }
    }

    private void OnDestroy()
    {
        if (ExplorableRoomLogic.instance && ExplorableRoomLogic.instance.fogController)
        {
            ExplorableRoomLogic.instance.fogController.onFoglevelChange -= FoglevelChanged;
        }
    }
}
