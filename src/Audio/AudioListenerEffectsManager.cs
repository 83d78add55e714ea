/*
 * Attaches a low-pass filter and a reverb filter to the room's audio listener object so that
 * callers can switch these effects on and off. Awake starts a coroutine that waits until
 * ExplorableRoomLogic.instance exists, reports IsReady and exposes a listener. It then reuses or
 * adds the two filter components and leaves both disabled. ListenerEffectsInitialised gates every
 * public method: before it is true, the Set methods log an error and return, and the Stop methods
 * return silently.
 */
using System.Collections;
using UnityEngine;

public class AudioListenerEffectsManager : MonoBehaviour
{
    AvatarListenerAdjustment audioListener;
    AudioLowPassFilter listenerEffectLowPassFilter;
    AudioReverbFilter listenerEffectReverbFilter;

    public bool ListenerEffectsInitialised { get; private set; }

	void Awake ()
    {
        StartCoroutine(InitialiseCoroutine());
	}

    IEnumerator InitialiseCoroutine()
    {
        ListenerEffectsInitialised = false;

        while (ExplorableRoomLogic.instance == null)
            yield return null;

        while (!ExplorableRoomLogic.instance.IsReady)
            yield return new WaitForSeconds(0.1f);

        // The assignment inside the condition uses Unity's object truthiness, so a missing or
        // destroyed listener counts as absent and is retried every 0.1 seconds.
        while (!(audioListener = ExplorableRoomLogic.instance.listener))
            yield return new WaitForSeconds(0.1f);

        // Set up low pass filter
        if (!(listenerEffectLowPassFilter = audioListener.gameObject.GetComponent<AudioLowPassFilter>()))
            listenerEffectLowPassFilter = audioListener.gameObject.AddComponent<AudioLowPassFilter>();

        // Set up reverb filter
        if (!(listenerEffectReverbFilter = audioListener.GetComponent<AudioReverbFilter>()))
            listenerEffectReverbFilter = audioListener.gameObject.AddComponent<AudioReverbFilter>();

        // Both filters start disabled, so the listener sounds unchanged until a Set call enables
        // one of them.
        listenerEffectLowPassFilter.enabled = false;

        listenerEffectReverbFilter.reverbPreset = AudioReverbPreset.User;
        listenerEffectReverbFilter.enabled = false;

        ListenerEffectsInitialised = true;
    }

    /// <summary>
    /// With the default arguments, the reverb level is -10000 mB, which is the quietest value
    /// Unity's reverb filter accepts.
    /// </summary>
    public void SetListenerReverbEffect(AudioReverbPreset reverbPreset = AudioReverbPreset.Drugged, float reverbLevel = -10000f, float dryLevel = 0f)
    {
        if (!ListenerEffectsInitialised)
        {
            AudioService.Instance.DebugAudioError("Failed to apply listener reverb effect as listener effects not yet initialised.");
            return;
        }
        if (listenerEffectReverbFilter != null)
        {
            // Assigning the requested preset first loads that preset's parameters into the filter.
            // Switching to User afterwards keeps them as a base and lets the two levels below be
            // set individually.
            listenerEffectReverbFilter.reverbPreset = reverbPreset;
            listenerEffectReverbFilter.reverbPreset = AudioReverbPreset.User;
            listenerEffectReverbFilter.reverbLevel = reverbLevel;
            listenerEffectReverbFilter.dryLevel = dryLevel;
            listenerEffectReverbFilter.enabled = true;
        }
    }

    public void StopListenerReverbEffect()
    {
        if (!this.ListenerEffectsInitialised)
        {
            return;
        }
        if (this.listenerEffectReverbFilter != null)
        {
            this.listenerEffectReverbFilter.enabled = false;
        }
    }

    /// <summary>
    /// The default of 22000 Hz is Unity's highest cutoff, so enabling the filter with no argument
    /// leaves the sound close to unfiltered.
    /// </summary>
    public void SetListenerLowPassEffect(float cutoffFrequency = 22000f)
    {
        if (!ListenerEffectsInitialised)
        {
            AudioService.Instance.DebugAudioError("Failed to apply listener low pass effect as listener effects not yet initialised.");
            return;
        }
        if (listenerEffectLowPassFilter != null)
        {
            listenerEffectLowPassFilter.cutoffFrequency = cutoffFrequency;
            listenerEffectLowPassFilter.enabled = true;
        }
    }

    public void StopListenerLowPassEffect()
    {
        if (!ListenerEffectsInitialised)
        {
            return;
        }
        if (listenerEffectLowPassFilter != null)
        {
            listenerEffectLowPassFilter.enabled = false;
        }
    }
}
