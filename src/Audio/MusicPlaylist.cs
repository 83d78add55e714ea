/*
 * Keeps an ordered list of track settings and hands them out one at a time to the music system
 * while at least one condition has activated the playlist. AddTriggeredCondition and
 * RemoveTriggeredCondition keep a sorted list of active conditions. The playlist is registered
 * with the music manager on each new condition and deregistered when the last one goes. Priority
 * and TimeTriggered read the head of that list. GetNextTrack walks the tracks by currentIndex,
 * which both the condition methods and a reset rewind to 0, while ShuffleTracks reorders the
 * serialized array in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds a playlist of music clips that allow special control
/// for playing queues of music for a given Dreamer (player)
/// </summary>
public class MusicPlaylist : MonoBehaviour {
    public enum MusicLoadType {
        LoadFromBundle = 0,
        LoadFromResources = 1,
    };

    public enum MusicWhenToLoad {
        LoadOnPlay = 0,
        PreloadOnSceneLoad = 2
    };

    public enum FadeType {
        Crossfade = 0,
        FadeOutThenIn = 1,
    };

    [Serializable]
    public struct MusicTrack {
        public string id;
        public MusicLoadType loadType;
        public MusicWhenToLoad whenToLoad;

        public string resourcesPath;
        public float volume;
        public bool loop;
        public float fadeInTime;
        public float fadeOutPreviousTime;
        public FadeType fadeType;
        /// <summary>
        /// Seconds added to the clip length when MusicPlayer times the next track, so a negative
        /// value starts the next track earlier.
        /// </summary>
        public float trackEndAdjustment;
    }

    // Public
    public MusicTrack[] tracks;
    public bool loopPlaylist;
    public bool shufflePlaylist;
    //Should the next track only start once the transition to it is complete (after previous one has faded out)
    public bool waitForTransitionToComplete = true;
    public float minTimeBetweenTracks;
    public float maxTimeBetweenTracks;
    public bool pausePreviousPlaylist; //This is applied when the playlist is played

    // Private
    private List<MusicCondition> conditionsTriggered = new List<MusicCondition>();
    /// <summary>
    /// Index of the next track to return, or -1 once a non-looping playlist has run out.
    /// </summary>
    private int currentIndex;

    public int Priority {
        get {
            // Sorted.
            if (conditionsTriggered.Count > 0) {
                // Index 0 holds the highest priority, and among equal priorities the latest
                // triggered, because AddTriggeredCondition re-sorts on every add and removal keeps
                // that order.
                return conditionsTriggered[0].priority;
            }

            return 0;
        }  
    }

    public float TimeTriggered {
        get {
            if (conditionsTriggered.Count > 0) {
                return conditionsTriggered[0].TimeTriggered;
            }

            return 0f;
        }
    }

    // Use this for initialization
    void Awake() {
        // An empty playlist logs and skips the remaining checks.
        if (tracks == null || tracks.Length == 0) {
            AudioService.Instance.DebugAudioError("MusicPlaylist had no tracks!");
            return;
        }

        foreach (var track in tracks) {
            if (String.IsNullOrEmpty(track.id)) {
                AudioService.Instance.DebugAudioError("A MusicTrack has a null or empty ID.");
            }
        }

        // Keeps the range for GetWaitTime ordered: min 5 and max 2 becomes 5 to 5, so every wait
        // is 5 seconds.
        if (maxTimeBetweenTracks < minTimeBetweenTracks) {
            maxTimeBetweenTracks = minTimeBetweenTracks;
        }
    }

    // Use this for initialization
    void Start() {
        for (int i = 0; i < tracks.Length; i++) {
            // Tracks marked for preload are handed to the music manager at scene start rather than
            // when played.
            if (tracks[i].whenToLoad ==  MusicWhenToLoad.PreloadOnSceneLoad) {
                AudioService.Instance.Music.PreloadMusicPlayer(tracks[i]);
            }
        }
    }

    public void AddTriggeredCondition(MusicCondition condition) {
        // A condition already in the list is ignored, so the index is not rewound twice for it.
        if (conditionsTriggered.Contains(condition) == false) {
            conditionsTriggered.Add(condition);

            // Sort the conditions by highest priority and then latest time triggered.
            conditionsTriggered = conditionsTriggered
                .OrderByDescending(c => c.priority)
                .ThenByDescending(c => c.TimeTriggered)
                .ToList<MusicCondition>();

            // Restart for when/if a conditional exit happens.
            currentIndex = 0;
            // Each new condition rewinds to the first track and, with shuffle on, deals a new
            // order, even when the playlist was already active.
            if (shufflePlaylist) {
                ShuffleTracks();
            }

            AudioService.Instance.Music.AddToActivePlaylists(this);
        }
    }

    public void RemoveTriggeredCondition(MusicCondition condition) {
        if (conditionsTriggered.Contains(condition)) {
            conditionsTriggered.Remove(condition);
            // The playlist stays active until its last condition is removed.
            if (conditionsTriggered.Count == 0) {
                AudioService.Instance.Music.RemoveFromActivePlaylists(this);
            }
        }
    }

    public bool GetNextTrack(out MusicTrack track, bool reset = false) {
        if (reset) {
            currentIndex = 0;
            if (shufflePlaylist) {
                ShuffleTracks();
            }
        }
        // A default track is returned alongside false when the playlist has stopped.
        track = new MusicTrack();

        if (currentIndex > -1) {
            track = tracks[currentIndex];
            // A looping track does not advance the index, so every call returns the same track
            // until a reset or a new condition.
            if (!track.loop) {
                currentIndex += 1;
                if (currentIndex >= tracks.Length) {
                    if (loopPlaylist) {
                        // currentIndex equals tracks.Length here, so Repeat wraps it to 0; with 3
                        // tracks, index 2 advances to 3 and wraps to 0.
                        currentIndex = (int)Mathf.Repeat(currentIndex, tracks.Length);
                        if (shufflePlaylist) {
                            ShuffleTracks();
                        }
                    } else {
                        // Stop the Playlist.
                        currentIndex = -1;
                    }
                }
            }
            return true;
        }

        return false;
    }

    public float GetWaitTime() {
        // Float Range includes both ends, so equal min and max give a fixed wait.
        return UnityEngine.Random.Range(minTimeBetweenTracks, maxTimeBetweenTracks);
    }

    private void ShuffleTracks() {
        for (int i = 0; i < tracks.Length; i++) {
            MusicTrack tmp = tracks[i];
            // Integer Range excludes its maximum, so r lies between i and Length-1 and any
            // remaining track can land at position i, a Fisher-Yates shuffle of the serialized
            // array itself.
            int r = UnityEngine.Random.Range(i, tracks.Length);
            tracks[i] = tracks[r];
            tracks[r] = tmp;
        }
    }

    private void OnDestroy() {
        // Deregisters only when an AudioService exists.
        if (AudioService.IsCreated) {
            AudioService.Instance.Music.RemoveFromActivePlaylists(this);
        }
    }
}
