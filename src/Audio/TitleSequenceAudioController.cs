/*
 * Plays the title sequence's sounds in response to numbered events: it starts the music condition,
 * fires one-shots and cross-fades two ambient loops with per-frame coroutines.
 */
using System.Collections;
using UnityEngine;

public class TitleSequenceAudioController : MonoBehaviour {
    [SerializeField]
    private MusicCondition mainMusicCondition;

    [SerializeField]
    private AudioSource luckyAmbientLoop;
    [SerializeField]
    private AudioSource automatonOneShot;
    [SerializeField]
    private AudioSource fogAmbientLoop;
    [SerializeField]
    private AudioSource houndsOneShot;

    private const float defaultFadeTime = 2f;

    public void PlayAudioEvent(int eventIndex) {
        // Indices 0 to 5 each map to one step; any other value does nothing.
        switch (eventIndex) {
            // Starts music
            case 0: {
                mainMusicCondition.TriggerConditionMet();
                break;
            }
            // Fade in lucky scene loop
            case 1: {
                StartCoroutine(FadeInAudioSource(luckyAmbientLoop, defaultFadeTime));
                break;
            }
            // Trigger automaton
            case 2: {
                automatonOneShot.Play();
                break;
            }
            // Swap lucky ambient with fog ambient
            case 3: {
                StartCoroutine(FadeOutAudioSource(luckyAmbientLoop, defaultFadeTime));
                // Both coroutines run together, so the lucky loop fades out while the fog loop
                // fades in over the same two seconds.
                StartCoroutine(FadeInAudioSource(fogAmbientLoop, defaultFadeTime));
                break;
            }
            // Hound focus
            case 4: {
                houndsOneShot.Play();
                break;
            }
            // Fade out fog loop
            case 5: {
                StartCoroutine(FadeOutAudioSource(fogAmbientLoop, defaultFadeTime));
                break;
            }
        };
    }

    private IEnumerator FadeInAudioSource(AudioSource source, float fadeTime = defaultFadeTime) {
        if (source.clip == null) {
            yield break;
        }
        // The source's volume as set before the call is the fade target; it is zeroed and then
        // raised back to that value.
        float targetVolume = source.volume;
        source.volume = 0;
        source.Play();

        while (source.volume < targetVolume) {
            // Each frame adds target times deltaTime over fadeTime: target 0.8, fadeTime 2 and
            // deltaTime 0.02 give 0.008 per frame, reaching 0.8 after about 100 frames or 2
            // seconds.
            source.volume = Mathf.Clamp(targetVolume / (fadeTime / Time.deltaTime) + source.volume, 0f, targetVolume);
            yield return 0;
        }
    }

    private IEnumerator FadeOutAudioSource(AudioSource source, float fadeTime = defaultFadeTime) {
        if (source.clip == null) {
            yield break;
        }
        float initialVolume = source.volume;

        while (source.volume > 0) {
            source.volume = Mathf.Clamp(source.volume - initialVolume / (fadeTime / Time.deltaTime), 0f, initialVolume);
            yield return 0;
        }
        // Pauses rather than stops once the volume reaches 0.
        source.Pause();
    }
}
