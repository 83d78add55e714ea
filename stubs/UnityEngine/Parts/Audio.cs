// Stand-in for Unity's audio (UnityEngine, UnityEngine.Audio): sources keep their settings and playing state over (unscaled) time; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioReverbPreset
    {
        Off, Generic, PaddedCell, Room, Bathroom, Livingroom, Stoneroom, Auditorium, Concerthall, Cave, Arena, Hangar, CarpetedHallway,
        Hallway, StoneCorridor, Alley, Forest, City, Mountains, Quarry, Plain, ParkingLot, SewerPipe, Underwater, Drugged, Dizzy, Psychotic, User,
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, playOnAwake = true, bypassListenerEffects;
        bool playing, paused;
        float started, offset;

        void Awake() { if (playOnAwake && clip != null) Play(); }

        /// <summary>
        /// Pitch scales elapsed time. A negative pitch still counts forward here, but Unity plays
        /// the clip backwards.
        /// </summary>
        float Elapsed => paused ? offset : offset + (Time.unscaledTime - started) * Mathf.Abs(pitch);
        // Playing from Play until the clip has run out (never, when looping), unless paused or stopped.
        public bool isPlaying => playing && !paused && clip != null && (loop || Elapsed <= clip.length);
        public float time
        {
            get => clip == null || !playing ? 0f : loop && clip.length > 0f ? Elapsed % clip.length : Mathf.Min(Elapsed, clip.length);
            set { offset = value; started = Time.unscaledTime; }
        }

        public void Play() { playing = clip != null; paused = false; offset = 0f; started = Time.unscaledTime; }
        public void Pause() { if (!playing || paused) return; offset = Elapsed; paused = true; }
        public void Stop() { playing = false; paused = false; offset = 0f; }

        // Like Unity: a temporary "One shot audio" object that plays the clip and is destroyed when it ends.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var s = go.AddComponent<AudioSource>();
            s.clip = clip; s.volume = volume;
            s.Play();
            Object.Destroy(go, clip.length);
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        static AudioListener() { EngineStandIn.Resetting += () => volume = 1f; }
    }

    public class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset = AudioReverbPreset.User;
        public float dryLevel, reverbLevel = -10000f;
    }
    public class AudioLowPassFilter : Behaviour { public float cutoffFrequency = 5000f; }
    public class AudioHighPassFilter : Behaviour { public float cutoffFrequency = 5000f; }
}

namespace UnityEngine.Audio
{
    // src imports UnityEngine.Audio but uses nothing from it.
    public static class NamespaceMarker { }
}
