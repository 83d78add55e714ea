// Stand-in for Unity's SceneManager and Scene (UnityEngine.SceneManagement): scenes are not written; loading one clears the old scene's objects and raises the events on an empty scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        public string name => SceneManager.Get(handle)?.name;
        public bool IsValid() => SceneManager.Get(handle) != null;
        public GameObject[] GetRootGameObjects() { int me = handle; return GameObject.all.Where(g => !g.destroyed && !g.asset && !g.building && g.transform.parent == null && g.sceneHandle == me).ToArray(); }
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        internal sealed class Entry { public int handle; public string name; }
        sealed class Pending { public string name; public LoadSceneMode mode; public AsyncOperation op; }

        internal const int DontDestroyHandle = -1;
        const string FirstSceneName = "Untitled";
        static readonly Entry dontDestroy = new Entry { handle = DontDestroyHandle, name = "DontDestroyOnLoad" };
        static readonly List<Entry> scenes = new List<Entry> { new Entry { handle = 1, name = FirstSceneName } };
        static readonly List<Pending> pending = new List<Pending>();
        static int active = 1, nextHandle = 2, loading;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static int ActiveHandle => loading != 0 ? loading : active;   // new root objects go here (the loading scene while its sceneLoaded runs)
        internal static Entry Get(int handle) => handle == DontDestroyHandle ? dontDestroy : scenes.FirstOrDefault(s => s.handle == handle);

        public static Scene GetActiveScene() => new Scene(active);
        public static Scene GetSceneByName(string name) => new Scene(scenes.LastOrDefault(s => s.name == name)?.handle ?? 0);

        // Loading happens at the end of the current frame (or of the next Tick when called between frames), as in Unity.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var p = new Pending { name = sceneName, mode = mode, op = new AsyncOperation() };
            p.op.SetProgress(0.9f);
            pending.Add(p);
            return p.op;
        }

        internal static void ProcessPending()
        {
            foreach (var p in pending.ToArray())
            {
                pending.Remove(p);
                var scene = new Entry { handle = nextHandle++, name = p.name };
                if (p.mode == LoadSceneMode.Single)
                {
                    foreach (var g in GameObject.all.ToArray())
                        if (!g.destroyed && !g.asset && g.transform.parent == null && g.sceneHandle != DontDestroyHandle) EngineCore.DestroyNow(g);
                    var old = GetActiveScene();
                    var gone = scenes.ToList();
                    scenes.Clear();
                    scenes.Add(scene);
                    active = scene.handle;
                    foreach (var e in gone) sceneUnloaded?.Invoke(new Scene(e.handle));
                    activeSceneChanged?.Invoke(old, new Scene(scene.handle));
                }
                else scenes.Add(scene);
                p.op.SetDone();
                loading = scene.handle;
                try { sceneLoaded?.Invoke(new Scene(scene.handle), p.mode); }
                finally { loading = 0; }
                // OnLevelWasLoaded receives -1 here, while Unity passes the build index of the
                // scene that was loaded.
                foreach (var c in Object.Live(typeof(MonoBehaviour), false, false).ToList())
                    if (EngineCore.FindMethod(c.GetType(), "OnLevelWasLoaded", 1) is MethodInfo m) EngineCore.Invoke(c, m, new object[] { -1 });
            }
        }

        internal static void Reset()
        {
            scenes.Clear();
            scenes.Add(new Entry { handle = 1, name = FirstSceneName });
            pending.Clear();
            active = 1; nextHandle = 2; loading = 0;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }
    }
}
