using System;
using System.Collections;
using Bundles;
using UnityEngine;

/// <summary>
/// Manages lifecycle and fade state for a single track.
/// </summary>
public class MusicPlayer : MonoBehaviour {
    /// <summary>
    /// Represents this track now finished
    /// </summary>
    /// <param name="player"></param>
    public delegate void DestructionHandler(MusicPlayer player);
    /// <summary>
    /// State of the track
    /// </summary>

    public enum PlayState {
        Loading = 0,
        Loaded = 1,
        Playing = 2,
        OutGoing = 3,
        LoadingFailed = 4,
    };

    /// <summary>
    /// Raised on every frame while Finished() holds, not once, so a handler should expect repeat
    /// calls until this player is gone.
    /// </summary>
    public event DestructionHandler ReadyToBeDestroyed;

    public PlayState State { get; private set; }
    public MusicPlaylist.MusicTrack Track;

    private AudioSource Source;
    /// <summary>
    /// Increment is in volume units per second and its sign gives the fade direction.
    /// </summary>
    private class FadeParameters {
        // Per second.
        public float Increment;
        public float TargetVolume;
    }
    private FadeParameters Fade;

    /// <summary>
    /// How long to wait between triggering the end of this track and starting the next one.
    /// </summary>
    public float WaitTimeForTrackEnd {
        get {
            // With no clip, or a clip of zero length, the caller does not wait at all.
            if (Source == null || Source.clip == null || Source.clip.length == 0) {
                return 0;
            }
            if (Track.loop) {
                // Track needs to end before next one is loaded.
                return 0;
            }
            // Example: a 120 s clip with trackEndAdjustment -2 and FadeOutThenIn with
            // fadeOutPreviousTime 3 gives 121 s.
            float timeToNextTrack = this.Source.clip.length + this.Track.trackEndAdjustment;
            if (Track.fadeType == MusicPlaylist.FadeType.FadeOutThenIn) {
                // Must wait out for fadeOutPreviousTime.
                timeToNextTrack += Track.fadeOutPreviousTime;
            }
            return timeToNextTrack;
        }
    }

    /// <summary>
    /// Prepares them to be loaded.
    /// </summary>
    /// <param name="track"></param>
    public void Initialise(MusicPlaylist.MusicTrack track) {
        Track = track;

        // The source starts silent so Play always fades in from 0, and bypassListenerEffects keeps
        // listener-level filters off this source.
        Source = this.gameObject.AddComponent<AudioSource>();
        Source.volume = 0;
        Source.loop = track.loop;
        Source.playOnAwake = false;
        Source.bypassListenerEffects = true;
        Fade = new FadeParameters();

        // Load and SetFade rely on Track, Source and Fade set here, so Initialise must run first.
        State = PlayState.Loading;
    }

    /// <summary>
    /// Start loading the track. This can be from this game's asset bundles or another.
    /// Either way there will be an AudioClip at the end of it.
    /// </summary>
    public void Load() {
        // Build OnComplete callback.
        Action<AudioClip> onComplete = delegate (AudioClip clip) {
            // On a null clip Source.clip stays unset, and State goes to LoadingFailed instead of
            // Loaded.
            if (clip == null) {
                AudioService.Instance.DebugAudioError("MusicPlayer failed to load track " + Track.id);
                State = PlayState.LoadingFailed;
                return;
            }

            Source.clip = clip;
            State = PlayState.Loaded;
        };

        // Any other load type starts nothing, and State stays Loading.
        if (Track.loadType == MusicPlaylist.MusicLoadType.LoadFromResources) {
            this.StartCoroutine(LoadFromResourcesCoroutine(onComplete));

        } else if (Track.loadType == MusicPlaylist.MusicLoadType.LoadFromBundle) {
            Requests.RequestType requestType;
            // Tracks preloaded at scene load use the MusicPreload request, and all others stream
            // as room music.
            if (Track.whenToLoad == MusicPlaylist.MusicWhenToLoad.PreloadOnSceneLoad) {
                requestType = Requests.RequestType.MusicPreload;
            } else {
                requestType = Requests.RequestType.RoomMusicStream;
            }
            this.StartCoroutine(LoadFromBundleCoroutine(requestType, onComplete));
        }
    }

    public void Play() {
        // State is set before the coroutine starts, so a Stop during its wait leaves State as
        // OutGoing and the source is never started.
        State = PlayState.Playing;
        this.StartCoroutine(PlayCoroutine());
    }

    public void Stop(float time = 0f) {
        State = PlayState.OutGoing;
        SetFade(0f, time);
    }

    public void SetFade(float targetVolume, float time) {
        Fade.TargetVolume = targetVolume;
        // Example: going from 0.2 to 0 over 2 s gives -0.1 per second. A time of 0 makes the
        // increment infinite, so the next UpdateFade clamps straight to the target.
        Fade.Increment = (targetVolume - Source.volume) / time;
    }

    void Update() {
        // Fade is null until Initialise runs.
        if (Fade != null) {
            UpdateFade();
        }

        if (Finished() && (ReadyToBeDestroyed != null)) {
            // Let manager know we have finished playing.
            ReadyToBeDestroyed(this);
        }
    }

    private IEnumerator PlayCoroutine() {
        if (Track.fadeType == MusicPlaylist.FadeType.FadeOutThenIn) {
            // FadeOutThenIn holds back the start by fadeOutPreviousTime so the previous track can
            // fade out first.
            yield return new WaitForSeconds(Track.fadeOutPreviousTime);
        }
        if (State == PlayState.Playing) {
            SetFade(Track.volume, Track.fadeInTime);
            // Applying one step now sets the volume before Source.Play, so the first audible frame
            // is not at a stale level.
            UpdateFade();

            Source.Play();
        }
    }

    private void UpdateFade() {
        if (Source.volume != Fade.TargetVolume) {
            // A zero increment would never move the volume, so it jumps to the target.
            if (Fade.Increment == 0) {
                Source.volume = Fade.TargetVolume;
            } else {
                // Clamp01 keeps the volume in the 0..1 range of AudioSource, and the check below
                // stops a large frame step from overshooting.
                Source.volume = Mathf.Clamp01(Source.volume + (Fade.Increment * Time.deltaTime));
                // Check if we have gone past our target.
                if ((Fade.Increment > 0 && Source.volume > Fade.TargetVolume) ||
                    (Fade.Increment < 0 && Source.volume < Fade.TargetVolume)) {
                    Source.volume = Fade.TargetVolume;
                }
            }
        }
    }

    /// <summary>
    /// Whether the track has faded out and can be destroyed
    /// </summary>
    /// <returns></returns>
    private bool Finished() {
        // Out-going and we are now at 0 volume.
        if (State == PlayState.OutGoing && Mathf.Approximately(Source.volume, 0) && Fade.TargetVolume == 0) {
            // Requiring a target of 0 keeps an out-going player that was given a non-zero fade
            // from counting as finished.
            return true;
        }

        return false;
    }

    // Coroutines

    private IEnumerator LoadFromResourcesCoroutine(Action<AudioClip> onComplete) {
        // The asset at resourcesPath must carry a MusicResource component, and the clip is read
        // from it.
        var request = Resources.LoadAsync<MusicResource>(Track.resourcesPath);
        while (!request.isDone) {
            yield return null;
        }

        var music = request.asset as MusicResource;

        if (music == null) {
            onComplete(null);
        } else {
            onComplete(music.Clip);
        }
    }

    private IEnumerator LoadFromBundleCoroutine(Requests.RequestType type, Action<AudioClip> onComplete) {
        // Wait until asset catalog etc is ready.
        while (!BundleManager.Instance.IsInitialized) {
            yield return null;
        }

        BundleKey bundleKey = AudioService.CreateMusicBundleKey(Track.id);
        // Polls once per frame. After a failure it still falls through to onComplete, where a null
        // clip sets LoadingFailed.
        while (!BundleManager.Instance.IsAssetDownloadedAndStartIfNeeded(bundleKey, type)) {
			if (BundleManager.Instance.HasAssetDownloadFailed(bundleKey)) {
				AudioService.Instance.DebugAudioError("MusicPlayer failed to load bundle for track " + Track.id);
				break;
			}
			yield return null;
		}

        AudioClip clip = BundleManager.Instance.GetSingleAsset<AudioClip>(bundleKey);
        onComplete(clip);
    }

    // Filters

    /// <summary>
    /// Applies or removes a filter on this track.
    /// </summary>
    /// <param name="enable">Whether to apply this filter or destroy it</param>
    /// <param name="filterType">Filter to apply</param>
    public void ToggleFilter(bool enable, MusicManager.MusicFilterType filterType) {
        // Any other filter type is ignored.
        if (filterType == MusicManager.MusicFilterType.HighPass) {
            ActivateHighPassFilter(enable);
        } else if (filterType == MusicManager.MusicFilterType.LowPass) {
            ActivateLowPassFilter(enable);
        } else if (filterType == MusicManager.MusicFilterType.DreamweaverReverb) {
            ActivateReverbFilter(enable);
        }
    }

    private void ActivateHighPassFilter(bool enable = true) {
        // There is at most one filter of each kind, so enabling it again keeps the existing filter
        // and its settings.
        AudioHighPassFilter filter = gameObject.GetComponent<AudioHighPassFilter>();
        if (filter == null) {
            if (enable) {
                filter = gameObject.AddComponent<AudioHighPassFilter>();
                filter.cutoffFrequency = 1200;
            }
        } else if (!enable) {
            Destroy(filter);
        }
    }

    private void ActivateLowPassFilter(bool enable = true) {
        AudioLowPassFilter filter = gameObject.GetComponent<AudioLowPassFilter>();
        if (filter == null) {
            if (enable) {
                filter = gameObject.AddComponent<AudioLowPassFilter>();
                filter.cutoffFrequency = 1200;
            }
        } else if (!enable) {
            Destroy(filter);
        }
    }

    private void ActivateReverbFilter(bool enable = true) {
        AudioReverbFilter filter = gameObject.GetComponent<AudioReverbFilter>();
        if (filter == null) {
            if (enable) {
                filter = gameObject.AddComponent<AudioReverbFilter>();
                filter.reverbPreset = AudioReverbPreset.Drugged;
                // User is set last so the custom reverb and dry levels below apply.
                filter.reverbPreset = AudioReverbPreset.User;
                filter.reverbLevel = 1000f;
                filter.dryLevel = -500f;
            }
        } else if (!enable) {
            Destroy(filter);
        }
    }
}
