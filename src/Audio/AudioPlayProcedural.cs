/*
 * Plays sound groups again and again, with a random wait between minInterval and maxInterval,
 * choosing each group in sequence or at random, and optionally from a random point in a box given
 * by this object's position and scale. A countdown coroutine sets readyToPlay when its wait ends.
 * Update then plays on the next frame that running is set and no transition is in progress, and
 * each play starts the next countdown. StartPlaying and StopPlaying let other components switch
 * this loop on and off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioPlayProcedural : InSceneAudio
{
    public List<string> soundGroupNames = new List<string>();
    public bool playOnStart = true;
    public bool randomPosition = true;
    public bool playInRandomOrder = true;
    [Range(0, 1)]
    public float volume = 1;
    [SerializeField] private Transform targetTransform;

    public float minInterval;
    public float maxInterval;

    private Vector3 minPosition;
    private Vector3 maxPosition;
    private Vector3 playPosition;

    private int clipIndex;
    private bool running;
    private bool readyToPlay;

    public float gizmosInnerRadius = 1;
    public float gizmosOuterRadius = 10;
    private IEnumerator countdownCoroutine;

    public override List<string> GetSoundGroupNames()
    {
        return soundGroupNames;
    }

    private void Start()
    {
        if (randomPosition)
        {
            // The box is centred on the position and spans the local scale on each axis; e.g.
            // position (10,0,0) with scale (4,2,2) gives x from 8 to 12. Rotation is not taken
            // into account.
            minPosition = new Vector3(transform.position.x - transform.localScale.x * 0.5f, transform.position.y - transform.localScale.y * 0.5f, transform.position.z - transform.localScale.z * 0.5f);
            maxPosition = new Vector3(transform.position.x + transform.localScale.x * 0.5f, transform.position.y + transform.localScale.y * 0.5f, transform.position.z + transform.localScale.z * 0.5f);

            // Create a child object containing this audio object to attach procedural audio to
            var newObject = new GameObject(gameObject.name + "_ProcAudioContainer");
            // Sounds play on this child, because MoveToRandomPosition refuses to move the object's
            // own transform.
            gameObject.AddChild(newObject, true);
            targetTransform = newObject.transform;
        }
        else
        {
            if (targetTransform == null)
            {
                targetTransform = transform;
            }
        }

        if (playOnStart)
        {
            running = true;
            // The first wait runs from zero up to maxInterval, so the first sound can come at
            // once. If maxInterval is zero or less, the countdown logs an error and the loop never
            // starts.
            StartCoroutine(StartCountdownToNextPlay(0, maxInterval));
        }
    }

    private void Update()
    {
        if (running)
        {
            if (Transition.TransitionManager.IsTransitioning)
            {
                return;
            }

            if (readyToPlay)
            {
                Play();
                readyToPlay = false;
            }
        }
    }

    private void Play()
    {
        if (soundGroupNames.Count == 0)
        {
            Debug.Log("[AUDIO] No audio bundles indexed for " + gameObject.name);
            return;
        }

        // GetClipIndex advances the stored index before it is read, so with several groups
        // sequential play starts at index 1.
        string clipToPlay = soundGroupNames[GetClipIndex(playInRandomOrder)];
        if (string.IsNullOrEmpty(clipToPlay))
        {
            Debug.Log("[AUDIO] No audio bundle specified for " + gameObject.name);
            return;
        }

        // Add the clip if it is not being loaded and is missing from the sound effects pool
        if (!AudioService.Instance.SFX.IsInProcessOfBeingLoaded(clipToPlay) && !AudioService.Instance.SFX.ExistsInSoundEffectsPool(clipToPlay))
        {
            AudioService.Instance.SFX.AddToSoundEffectsPool(clipToPlay, Requests.RequestType.SoundEffectBundleAsync);
        }

        // Play the audio clip
        if (randomPosition)
        {
            MoveToRandomPosition();
        }

        AudioService.Instance.SFX.PlaySound(clipToPlay, targetTransform, volume, 0);

        // Prepare to play the next clip
        countdownCoroutine = StartCountdownToNextPlay(minInterval, maxInterval);
        // Keeping the enumerator lets StopPlaying stop this countdown; the first countdown,
        // started in Start, is not stored.
        StartCoroutine(countdownCoroutine);
    }

    private IEnumerator StartCountdownToNextPlay(float min, float max)
    {
        // After any of these errors readyToPlay is never set, so playback stalls until
        // StartPlaying is called.
        if (max < min || max <= 0 || min < 0)
        {
            AudioService.Instance.DebugAudioError("Invalid proc audio time interval settings on " + this.gameObject.name);
            yield break;
        }

        if (max > 0)
        {
            yield return new WaitForSeconds(Random.Range(min, max));
        }

        readyToPlay = true;
    }

    public void StartPlaying()
    {
        running = true;
        readyToPlay = true;
    }

    public void StopPlaying(bool cutOffCurrentlyPlayingSounds = false)
    {
        running = false;
        readyToPlay = false;
        if (countdownCoroutine != null)
        {
            StopCoroutine(countdownCoroutine);
        }

        if (cutOffCurrentlyPlayingSounds)
        {
            foreach (string soundGroupName in soundGroupNames)
            {
                AudioService.Instance.SFX.StopSoundOnTransform(soundGroupName, targetTransform);
            }
        }
    }

    private int GetClipIndex(bool random)
    {
        int newVal;
        if (random && soundGroupNames.Count > 1)
        {
            // Draws again until the index differs from the previous one, so no group plays twice
            // in a row; e.g. with three groups and clipIndex 2, only 0 or 1 is kept.
            do
            {
                newVal = Random.Range(0, soundGroupNames.Count);
            }
            while (newVal == clipIndex);
        }
        else
        {
            // Wraps to 0 past the end, e.g. 0, 1, 2, 0 for three groups; a single group always
            // gives 0.
            newVal = clipIndex + 1;

            if (newVal >= soundGroupNames.Count)
            {
                newVal = 0;
            }
        }

        clipIndex = newVal;
        return newVal;
    }

    private void MoveToRandomPosition()
    {
        // Reached only when randomPosition is true but the target is this object, e.g. if
        // randomPosition was turned on after Start. The sound then plays where the object already
        // is.
        if (targetTransform == transform)
        {
            Debug.Log("[AUDIO] Proc audio tried to move its own transform on " + gameObject.name + ". Aborting.");
            return;
        }
        playPosition = new Vector3(Random.Range(minPosition.x, maxPosition.x), Random.Range(minPosition.y, maxPosition.y), Random.Range(minPosition.z, maxPosition.z));
        targetTransform.position = playPosition;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Vector3 p = this.transform.position;
        Gizmos.DrawWireSphere(p, gizmosInnerRadius);
        Gizmos.DrawWireSphere(p, gizmosOuterRadius);
    }
}
