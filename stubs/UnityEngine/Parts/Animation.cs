// Stand-in for Unity's animation (UnityEngine): Animator, controllers, clips and the legacy Animation keep their state and timing; nothing is posed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AnimationEvent
    {
        public float floatParameter;
        public int intParameter;
    }

    public class AnimationClip : Object
    {
        /// <summary>
        /// This is writable and 0 until set here; in Unity, length is a read-only property read
        /// from the clip.
        /// </summary>
        public float length;
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] protected AnimationClip[] m_Clips = new AnimationClip[0];
        public virtual AnimationClip[] animationClips => (AnimationClip[])m_Clips.Clone();
    }

    public class AnimationClipPair
    {
        public AnimationClip originalClip, overrideClip;
    }

    // Replaces clips of a controller by name; the states keep their names.
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] List<AnimationClip> originals = new List<AnimationClip>(), overrides = new List<AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set { m_Controller = value; originals.Clear(); overrides.Clear(); }
        }
        public AnimationClip this[string name]
        {
            get { int i = originals.FindIndex(c => c != null && c.name == name); return i < 0 ? m_Controller?.animationClips.FirstOrDefault(c => c != null && c.name == name) : overrides[i] ?? originals[i]; }
            set
            {
                int i = originals.FindIndex(c => c != null && c.name == name);
                if (i >= 0) { overrides[i] = value; return; }
                var original = m_Controller?.animationClips.FirstOrDefault(c => c != null && c.name == name) ?? new AnimationClip { name = name };
                originals.Add(original); overrides.Add(value);
            }
        }
        public AnimationClipPair[] clips
        {
            get => originals.Select((c, i) => new AnimationClipPair { originalClip = c, overrideClip = overrides[i] }).ToArray();
            set { originals.Clear(); overrides.Clear(); foreach (var p in value ?? new AnimationClipPair[0]) { originals.Add(p.originalClip); overrides.Add(p.overrideClip); } }
        }
        public override AnimationClip[] animationClips
        {
            get
            {
                var list = (m_Controller?.animationClips ?? new AnimationClip[0]).ToList();
                for (int i = 0; i < originals.Count; i++)
                {
                    int j = list.IndexOf(originals[i]);
                    if (j >= 0) list[j] = overrides[i] ?? originals[i]; else if (overrides[i] != null) list.Add(overrides[i]);
                }
                return list.ToArray();
            }
        }
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name, m_Layer;
        internal float m_NormalizedTime, m_Length;
        public int nameHash => m_Name == null ? 0 : Animator.StringToHash(m_Layer + "." + m_Name);
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public bool IsName(string name) => m_Name != null && (name == m_Name || name == m_Layer + "." + m_Name);
        // States made by the stand-in carry no tags.
        public bool IsTag(string tag) => false;
    }

    public struct AnimatorTransitionInfo
    {
        // Transitions made by CrossFade have no user name.
        public bool IsUserName(string name) => false;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public class Animator : Behaviour
    {
        [Serializable]
        internal class Param { public string name; public float value; }
        [Serializable]
        internal class Layer { public string state, next; public float start, startNormalized, fadeEnd, nextStart, weight; }

        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        [SerializeField] List<Param> parameters = new List<Param>();
        [SerializeField] List<Layer> layers = new List<Layer>();
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();

        // Unity's hash of state and parameter names (a CRC-32 of the UTF-8 text).
        public static int StringToHash(string name)
        {
            uint c = 0xFFFFFFFFu;
            foreach (var b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            }
            int h = (int)(c ^ 0xFFFFFFFFu);
            lock (names) names[h] = name;
            return h;
        }

        /// <summary>
        /// These are fixed at zero and identity here; in Unity they give the root motion of the
        /// last evaluated frame.
        /// </summary>
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;
        /// <summary>
        /// This counts the layers touched here, at least one once a controller is set; Unity counts
        /// the layers defined in the controller.
        /// </summary>
        public int layerCount => runtimeAnimatorController == null ? 0 : Math.Max(1, layers.Count);

        Param P(string name, bool create)
        {
            var p = parameters.Find(x => x.name == name);
            if (p == null && create) parameters.Add(p = new Param { name = name });
            return p;
        }
        /// <summary>
        /// An unknown name creates a parameter here, shared by float, bool and trigger calls; Unity
        /// warns that the parameter does not exist and changes nothing.
        /// </summary>
        public void SetFloat(string name, float value) => P(name, true).value = value;
        public float GetFloat(string name) => P(name, false)?.value ?? 0f;
        public void SetBool(string name, bool value) => P(name, true).value = value ? 1f : 0f;
        public bool GetBool(string name) => (P(name, false)?.value ?? 0f) != 0f;
        /// <summary>
        /// The trigger stays set until ResetTrigger here; in Unity a transition that fires consumes
        /// it.
        /// </summary>
        public void SetTrigger(string name) => SetBool(name, true);
        public void ResetTrigger(string name) => SetBool(name, false);

        // The layer to change (made on first use) or, for reading, the layer as it stands (blank when never used).
        Layer L(int index, bool create = true)
        {
            if (index < 0) index = 0;
            if (!create && index >= layers.Count) return new Layer();
            while (layers.Count <= index) layers.Add(new Layer { weight = layers.Count == 0 ? 1f : 0f });
            var l = layers[index];
            // A finished cross-fade makes its target the current state.
            if (l.next != null && Time.time >= l.fadeEnd) { l.state = l.next; l.start = l.nextStart; l.startNormalized = 0f; l.next = null; }
            return l;
        }
        public void SetLayerWeight(int layerIndex, float weight) => L(layerIndex).weight = weight;

        AnimationClip ClipFor(string state) => state == null ? null : runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && c.name == state);
        float LengthOf(string state) { var c = ClipFor(state); return c != null && c.length > 0f ? c.length : 1f; }
        static string Resolve(string stateName) { if (stateName == null) return null; int dot = stateName.LastIndexOf('.'); return dot >= 0 ? stateName.Substring(dot + 1) : stateName; }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            var l = L(layer);
            // Any state name is accepted here; Unity warns when the controller has no such state
            // and keeps the current one.
            l.state = Resolve(stateName); l.next = null; l.start = Time.time; l.startNormalized = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            // Only hashes that StringToHash has returned in this process map back to a name, and
            // others do nothing; Unity matches the hash against the controller's states.
            string n; lock (names) names.TryGetValue(stateNameHash, out n);
            if (n != null) Play(n, layer, normalizedTime);
        }
        // transitionDuration is a fraction of the current state's length, as in Unity.
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f)
        {
            var l = L(layer);
            if (l.state == null || transitionDuration <= 0f) { Play(stateName, layer, normalizedTime); return; }
            l.next = Resolve(stateName); l.nextStart = Time.time; l.fadeEnd = Time.time + transitionDuration * LengthOf(l.state);
        }

        /// <summary>
        /// Elapsed time is scaled by the current speed when read, so a speed change rescales time
        /// already played and playback runs on while disabled; Unity accumulates time per update
        /// and pauses when disabled.
        /// </summary>
        AnimatorStateInfo Info(string state, float start, float startNormalized, int layer) => state == null ? default : new AnimatorStateInfo
        {
            m_Name = state, m_Layer = layer == 0 ? "Base Layer" : "Layer " + layer, m_Length = LengthOf(state),
            m_NormalizedTime = startNormalized + (Time.time - start) * speed / LengthOf(state),
        };
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { var l = L(layerIndex, false); return Info(l.state, l.start, l.startNormalized, layerIndex); }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { var l = L(layerIndex, false); return Info(l.next, l.nextStart, 0f, layerIndex); }
        public bool IsInTransition(int layerIndex) => L(layerIndex, false).next != null;
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var c = ClipFor(L(layerIndex, false).state);
            return c == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = c } };
        }
    }

    // ---- legacy Animation ----
    public class AnimationState
    {
        internal AnimationClip m_Clip;
        internal bool playing;
        internal float start, offset;
        public float speed = 1f, weight = 1f;
        public string name => m_Clip != null ? m_Clip.name : "";
        public AnimationClip clip => m_Clip;
        public float length => m_Clip != null ? m_Clip.length : 0f;
        public float time
        {
            get => playing ? offset + (Time.time - start) * speed : offset;
            set { offset = value; start = Time.time; }
        }
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
        internal bool Running => playing && (speed >= 0f ? time <= length : time >= 0f);
    }

    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
        [NonSerialized] List<AnimationState> states;

        List<AnimationState> States()
        {
            if (states == null)
            {
                states = new List<AnimationState>();
                foreach (var c in m_Animations.Concat(new[] { clip }).Where(c => c != null).Distinct())
                    states.Add(new AnimationState { m_Clip = c });
            }
            return states;
        }
        public AnimationState this[string name] => States().Find(s => s.name == name);
        public IEnumerator GetEnumerator() => States().ToArray().GetEnumerator();
        public AnimationClip GetClip(string name) => this[name]?.clip;
        public bool isPlaying => States().Any(s => s.Running);
        public bool IsPlaying(string name) => this[name]?.Running ?? false;

        void Awake() { if (playAutomatically && clip != null) Play(); }

        public bool Play() => clip != null && Play(clip.name);
        public bool Play(string animation)
        {
            var s = this[animation];
            if (s == null) { Debug.LogWarning($"The animation state {animation} could not be played because it couldn't be found!"); return false; }
            foreach (var o in States()) o.playing = false;
            s.playing = true; s.offset = s.speed < 0f ? s.length : 0f; s.start = Time.time;
            return true;
        }
        public void Stop() { foreach (var s in States()) { s.playing = false; s.offset = 0f; } }
    }
}

namespace UnityEngine.Animations
{
    // src imports UnityEngine.Animations but uses nothing from it.
    public static class NamespaceMarker { }
}
