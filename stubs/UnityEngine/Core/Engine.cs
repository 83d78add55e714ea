// Stand-in for Unity's player loop (UnityEngine): the host handle EngineStandIn, lifecycle messages, coroutines, Invoke, deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineStandIn
    {
        public static event Action Resetting;
        public static bool QuitRequested { get; internal set; }
        public static List<string> OpenedUrls { get; } = new List<string>();
        static string dataRoot;
        public static string DataRoot { get => dataRoot ?? (dataRoot = FindDataRoot()); set { dataRoot = value; Resources.ClearCache(); } }

        public static void Tick(float deltaTime) => EngineCore.Tick(deltaTime);
        public static void Run(float seconds) { for (int i = 0, n = (int)Math.Ceiling(seconds * 30f - 1e-3f); i < n; i++) Tick(1f / 30f); }
        public static void Reset() { EngineCore.Reset(); Resetting?.Invoke(); }

        static string FindDataRoot()
        {
            var env = Environment.GetEnvironmentVariable("UNITY_DATA_ROOT");
            if (!string.IsNullOrEmpty(env)) return env;
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "src"))) return Path.Combine(d.FullName, "src");
            return Directory.GetCurrentDirectory();
        }
    }

    internal sealed class EngineInvoke { public MonoBehaviour owner; public string method; public float due, rate; }

    internal static class EngineCore
    {
        static readonly List<Component> updaters = new List<Component>();
        static readonly List<Component> startQueue = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<EngineInvoke> invokes = new List<EngineInvoke>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        static int endOfFrameFrame = -1;

        internal static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // ---- reflection messages ----
        internal static MethodInfo FindMethod(Type t, string name, int paramCount)
        {
            if (methodCache.TryGetValue((t, name, paramCount), out var found)) return found;
            for (var k = t; k != null && k != typeof(object) && found == null; k = k.BaseType)
                found = k.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == paramCount);
            return methodCache[(t, name, paramCount)] = found;
        }
        internal static MethodInfo FindMethod(Type t, string name) => FindMethod(t, name, 0);
        // A message handler for an optional argument: prefer the one-parameter form when a value is given.
        internal static MethodInfo FindMessage(Type t, string name, object value)
        {
            var one = FindMethod(t, name, 1);
            if (one != null && value != null && !one.GetParameters()[0].ParameterType.IsInstanceOfType(value)) one = null;
            var none = FindMethod(t, name, 0);
            return value != null ? one ?? none : none ?? one;
        }
        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }
        internal static object CallIfPresent(object target, string name)
        {
            var m = FindMethod(target.GetType(), name);
            return m == null ? null : Invoke(target, m, null);
        }

        // ---- lifecycle ----
        internal static void Register(Component c)
        {
            var t = c.GetType();
            if (FindMethod(t, "Update") != null || FindMethod(t, "LateUpdate") != null || FindMethod(t, "FixedUpdate") != null) updaters.Add(c);
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object's activity and its enabled flag.
        internal static void Refresh(Component c)
        {
            if (c.destroyed || c is Transform || c.go == null) return;
            bool goActive = c.go.activeInHierarchy;
            if (goActive && !c.awoken)
            {
                c.awoken = true;
                CallIfPresent(c, "Awake");
                if (c.destroyed) return;
                goActive = c.go.activeInHierarchy;
            }
            bool want = goActive && c.awoken && (!(c is Behaviour b) || b.enabledValue);
            if (want && !c.enabledState)
            {
                c.enabledState = true;
                if (!c.started) startQueue.Add(c);
                CallIfPresent(c, "OnEnable");
            }
            else if (!want && c.enabledState)
            {
                c.enabledState = false;
                CallIfPresent(c, "OnDisable");
            }
            if (!goActive && c is MonoBehaviour) StopCoroutines(co => co.owner == c);
        }
        internal static void RefreshTree(GameObject root)
        {
            foreach (var g in root.Tree(true).ToList())
                foreach (var c in g.components.ToArray()) Refresh(c);
        }
        internal static void Wake(ScriptableObject so) { CallIfPresent(so, "Awake"); CallIfPresent(so, "OnEnable"); }

        static void RunStarts()
        {
            for (int guard = 0; startQueue.Count > 0 && guard < 100; guard++)
            {
                var batch = startQueue.ToArray();
                startQueue.Clear();
                foreach (var c in batch)
                {
                    if (c.destroyed || !c.enabledState || c.started) continue;
                    c.started = true;
                    if (CallIfPresent(c, "Start") is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e, null);
                }
            }
        }
        static void RunUpdaters(string message)
        {
            foreach (var c in updaters.ToArray())
                if (!c.destroyed && c.enabledState && c.started) { var m = FindMethod(c.GetType(), message); if (m != null) Invoke(c, m, null); }
        }

        // ---- the frame ----
        internal static void Tick(float dt)
        {
            Time.Advance(Math.Max(0f, dt));
            updaters.RemoveAll(c => c.destroyed);
            RunStarts();
            Time.inFixedStep = true;
            // FixedUpdate and the physics step run exactly once per Tick whatever the deltaTime,
            // while Unity runs as many fixed steps as the elapsed time holds, which can be none or
            // several.
            RunUpdaters("FixedUpdate");
            // WaitForFixedUpdate coroutines resume here before Physics.Step, while Unity resumes
            // them after the physics simulation of that fixed step.
            RunCoroutines(Coroutine.Fixed);
            Physics.Step();
            Time.inFixedStep = false;
            Input.SendMouseEvents();
            RunUpdaters("Update");
            RunInvokes();
            RunCoroutines(Coroutine.NextFrame);
            RunUpdaters("LateUpdate");
            endOfFrameFrame = Time.frameCount;
            RunCoroutines(Coroutine.EndOfFrame);
            ProcessDestroys();
            SceneManager.ProcessPending();
            Input.EndFrame();
        }

        internal static void Reset()
        {
            for (int round = 0; round < 3 && GameObject.all.Count > 0; round++)
                foreach (var g in GameObject.all.ToArray())
                    if (!g.destroyed && g.transform.parent == null) DestroyNow(g);
            foreach (var g in GameObject.all) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            foreach (var o in Object.others) o.destroyed = true;
            foreach (var co in coroutines) co.done = true;
            GameObject.all.Clear(); Object.others.Clear(); updaters.Clear(); startQueue.Clear();
            coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); endOfFrameFrame = -1;
            Time.Reset(); PlayerPrefs.DeleteAll(); Input.Reset(); Application.Reset(); Screen.Reset(); Cursor.Reset();
            Resources.ClearCache(); SceneManager.Reset();
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object o, float t) => destroyQueue.Add(new KeyValuePair<Object, float>(o, t <= 0f ? float.NegativeInfinity : Time.time + t));
        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 20; guard++)
            {
                var due = destroyQueue.Where(e => Time.time >= e.Value).ToList();
                if (due.Count == 0) break;
                destroyQueue.RemoveAll(e => Time.time >= e.Value);
                foreach (var e in due) DestroyNow(e.Key);
            }
        }

        static readonly HashSet<Object> destroying = new HashSet<Object>();
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed || !destroying.Add(o)) return;
            try
            {
                switch (o)
                {
                    case GameObject g:
                        var tree = g.Tree(true).ToList();
                        var comps = tree.SelectMany(x => x.components.ToArray()).ToList();
                        foreach (var c in comps) if (c.enabledState && !c.destroyed) { c.enabledState = false; CallIfPresent(c, "OnDisable"); }
                        foreach (var c in comps) if (c.awoken && !c.destroyed) CallIfPresent(c, "OnDestroy");
                        foreach (var x in tree) { x.destroyed = true; foreach (var c in x.components) c.destroyed = true; }
                        g.transform.parentT?.children.Remove(g.transform);
                        GameObject.all.RemoveAll(x => x.destroyed);
                        break;
                    case Transform _:
                        Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                        return;
                    case Component c:
                        if (c.enabledState) { c.enabledState = false; CallIfPresent(c, "OnDisable"); }
                        if (c.awoken) CallIfPresent(c, "OnDestroy");
                        c.destroyed = true;
                        c.go?.components.Remove(c);
                        break;
                    default:
                        if (o is ScriptableObject) { CallIfPresent(o, "OnDisable"); CallIfPresent(o, "OnDestroy"); }
                        o.destroyed = true;
                        Object.others.Remove(o);
                        break;
                }
                StopCoroutines(co => co.owner.destroyed);
                invokes.RemoveAll(i => i.owner.destroyed);
            }
            finally { destroying.Remove(o); }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (owner.destroyed || owner.go == null || !owner.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine, methodName = methodName };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }
        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (var co in coroutines.Where(c => match(c)).ToList()) { co.done = true; coroutines.Remove(co); }
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co, false); return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co, true); return; }
                    continue;
                }
                co.frame = Time.frameCount;
                co.waitOn = null;
                switch (top.Current)
                {
                    case WaitForSeconds w: co.kind = Coroutine.Seconds; co.until = Time.time + w.seconds; return;
                    // With no rendering, end of frame here means right after LateUpdate, while
                    // Unity resumes these after the frame has been rendered.
                    case WaitForEndOfFrame _: co.kind = Coroutine.EndOfFrame; if (endOfFrameFrame == Time.frameCount) co.frame++; return;
                    case WaitForFixedUpdate _: co.kind = Coroutine.Fixed; return;
                    case Coroutine c:
                        if (c.done) continue;
                        co.kind = Coroutine.WaitCoroutine; co.waitOn = c;
                        (c.waiters ?? (c.waiters = new List<Coroutine>())).Add(co);
                        return;
                    case AsyncOperation op: co.kind = Coroutine.Async; co.waitOn = op; return;
                    case IEnumerator e: co.stack.Push(e); continue;
                    default: co.kind = Coroutine.NextFrame; return;
                }
            }
        }
        static void Finish(Coroutine co, bool completed)
        {
            co.done = true;
            coroutines.Remove(co);
            if (!completed || co.waiters == null) return;
            foreach (var w in co.waiters.ToArray())
                if (!w.done && w.waitOn == co && Object.Alive(w.owner)) Step(w);
        }
        static bool Ready(Coroutine co, int phase)
        {
            int f = Time.frameCount;
            switch (co.kind)
            {
                case Coroutine.NextFrame: return phase == Coroutine.NextFrame && f > co.frame;
                case Coroutine.Seconds: return phase == Coroutine.NextFrame && f > co.frame && Time.time >= co.until;
                case Coroutine.WaitCoroutine: return phase == Coroutine.NextFrame && ((Coroutine)co.waitOn).done;
                case Coroutine.Async: return phase == Coroutine.NextFrame && f > co.frame && ((AsyncOperation)co.waitOn).isDone;
                case Coroutine.EndOfFrame: return phase == Coroutine.EndOfFrame && f >= co.frame;
                case Coroutine.Fixed: return phase == Coroutine.Fixed && f > co.frame;
            }
            return false;
        }
        static void RunCoroutines(int phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!Object.Alive(co.owner)) { co.done = true; coroutines.Remove(co); continue; }
                if (Ready(co, phase)) Step(co);
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
            => invokes.Add(new EngineInvoke { owner = owner, method = method, due = Time.time + Math.Max(0f, time), rate = rate });
        static void RunInvokes()
        {
            foreach (var e in invokes.ToArray())
            {
                if (!invokes.Contains(e) || Time.time < e.due) continue;
                if (!Object.Alive(e.owner)) { invokes.Remove(e); continue; }
                if (e.rate > 0f) { e.due += e.rate; if (e.due <= Time.time) e.due = Time.time + e.rate; }
                else invokes.Remove(e);
                var m = FindMethod(e.owner.GetType(), e.method);
                if (m == null) Debug.LogError($"Trying to Invoke method: {e.owner.GetType().Name}.{e.method} couldn't be called.");
                else Invoke(e.owner, m, null);
            }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal const int NextFrame = 0, Seconds = 1, EndOfFrame = 2, Fixed = 3, WaitCoroutine = 4, Async = 5;
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int kind, frame;
        internal float until;
        internal object waitOn;
        internal List<Coroutine> waiters;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < until;
                if (!wait) until = -1f;
                return wait;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    // Engine-parts may subclass it: override isDone/progress, or call SetDone/SetProgress.
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only done and progress are kept; Unity's completed event, allowSceneActivation and
        /// priority have no counterpart here.
        /// </summary>
        bool done;
        float progressValue;
        public virtual bool isDone => done;
        public virtual float progress => isDone ? 1f : progressValue;
        protected internal void SetProgress(float value) => progressValue = value;
        protected internal void SetDone() { done = true; progressValue = 1f; }
    }
}
