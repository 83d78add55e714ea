// Stand-in for Dark Tonic's Master Audio: plays nothing, but keeps its sound groups (registered by
// DynamicSoundGroupCreators), their volumes, pitches and mutes, and which sounds are playing on which transforms.
// The first MasterAudio object (the login scene's) lives on through the scenes that follow.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class SoundGroup
    {
        public readonly string Name;
        public float Volume = 1f;
        public float Pitch = 1f;
        public bool Muted;
        public int PlayCount;
        public readonly List<Transform> PlayingOn = new List<Transform>();
        internal readonly List<DynamicSoundGroupCreator> creators = new List<DynamicSoundGroupCreator>();

        public SoundGroup(string name) { Name = name; }
        public bool IsPlaying => PlayingOn.Count > 0;
    }

    public class MasterAudio : MonoBehaviour
    {
        private static MasterAudio instance;
        public readonly Dictionary<string, SoundGroup> Groups = new Dictionary<string, SoundGroup>();

        public static MasterAudio Instance
        {
            get
            {
                if (!instance) instance = FindObjectOfType<MasterAudio>();
                return instance ? instance : null;
            }
        }

        private void Awake()
        {
            if (!instance) { instance = this; DontDestroyOnLoad(gameObject); }
            foreach (var creator in FindObjectsOfType<DynamicSoundGroupCreator>()) creator.Register();
        }

        private static SoundGroup Group(string name)
        {
            var ma = Instance;
            return ma != null && name != null && ma.Groups.TryGetValue(name, out var g) ? g : null;
        }

        public static bool SoundGroupExists(string sType) => Group(sType) != null;

        // Plays the sound (nothing is heard) at the transform; it lasts one frame unless stopped first.
        public static IEnumerator PlaySound3DAtTransformAndWaitUntilFinished(string sType, Transform sourceTrans, float volumePercentage = 1f,
            float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            var group = Group(sType);
            if (group == null) { Debug.LogWarning("MasterAudio: no sound group named " + sType); yield break; }
            group.PlayCount++;
            group.PlayingOn.Add(sourceTrans);
            yield return null;
            group.PlayingOn.Remove(sourceTrans);
        }

        public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType) => Group(sType)?.PlayingOn.RemoveAll(t => t == sourceTrans);

        public static void StopAllOfSound(string sType) => Group(sType)?.PlayingOn.Clear();

        public static void ChangeVariationVolume(string sType, bool changeAllVariations, string variationName, float volume)
        {
            var group = Group(sType);
            // The changeAllVariations and variationName arguments are ignored here, and one volume
            // is stored for the whole group. Master Audio sets the volume on every variation, or
            // only on the named one.
            if (group != null) group.Volume = volume;
        }

        public static void ChangeVariationPitch(string sType, bool changeAllVariations, string variationName, float pitch)
        {
            var group = Group(sType);
            // As with volume, the arguments that pick variations are ignored, and the pitch is
            // kept per group rather than per variation as in Master Audio.
            if (group != null) group.Pitch = pitch;
        }

        public static void MuteGroup(string sType, bool shouldCheckMuteStatus = true)
        {
            var group = Group(sType);
            if (group != null) group.Muted = true;
        }

        public static void UnmuteGroup(string sType, bool shouldCheckMuteStatus = true)
        {
            var group = Group(sType);
            if (group != null) group.Muted = false;
        }

        internal void Add(string name, DynamicSoundGroupCreator creator)
        {
            if (!Groups.TryGetValue(name, out var g)) Groups[name] = g = new SoundGroup(name);
            if (!g.creators.Contains(creator)) g.creators.Add(creator);
        }

        internal void Remove(string name, DynamicSoundGroupCreator creator)
        {
            if (Groups.TryGetValue(name, out var g) && g.creators.Remove(creator) && g.creators.Count == 0) Groups.Remove(name);
        }
    }

    // Creates the sound groups named by its child objects (or, with no children, the group of its own name) while it is enabled.
    public class DynamicSoundGroupCreator : MonoBehaviour
    {
        private List<string> GroupNames
        {
            get
            {
                var names = transform.Cast<Transform>().Select(t => t.name).ToList();
                if (names.Count == 0) names.Add(name.Replace("(Clone)", "").Trim());
                return names;
            }
        }

        internal void Register()
        {
            var ma = MasterAudio.Instance;
            if (ma != null) foreach (var name in GroupNames) ma.Add(name, this);
        }

        private void OnEnable() => Register();

        private void OnDisable()
        {
            var ma = MasterAudio.Instance;
            if (ma != null) foreach (var name in GroupNames) ma.Remove(name, this);
        }
    }
}
