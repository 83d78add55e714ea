// Stand-in for Unity's AssetBundle (UnityEngine): a bundle is a folder (or a single file) on this machine; its view files
// (*.view.xml) load as GameObjects/ScriptableObjects, other files as TextAssets, and missing art as blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        static AssetBundle() { EngineStandIn.Resetting += loaded.Clear; }

        string root;
        string[] files = new string[0];
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromFile(string path)
        {
            path = Path.GetFullPath(path);
            if (loaded.Any(l => l.root == path)) { Debug.LogError($"The AssetBundle '{path}' can't be loaded because another AssetBundle with the same files is already loaded."); return null; }
            string[] found = Directory.Exists(path) ? Directory.GetFiles(path, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta") && !f.EndsWith(".cs")).OrderBy(f => f, StringComparer.Ordinal).ToArray()
                : File.Exists(path) ? new[] { path } : null;
            if (found == null) { Debug.LogError($"Unable to open archive file: {path}"); return null; }
            var b = new AssetBundle { root = path, files = found, name = Path.GetFileName(path) };
            loaded.Add(b);
            return b;
        }

        static string AssetName(string file) { var n = Path.GetFileName(file); return n.EndsWith(".view.xml", StringComparison.OrdinalIgnoreCase) ? n.Substring(0, n.Length - 9) : Path.GetFileNameWithoutExtension(n); }
        string Relative(string file) => (Directory.Exists(root) ? Path.GetRelativePath(root, file) : Path.GetFileName(file)).Replace('\\', '/').ToLowerInvariant();

        public bool Contains(string name) => FindFile(name) != null;
        // By asset name (file name without extension) or by path inside the bundle, case-insensitive.
        string FindFile(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            name = name.Replace('\\', '/');
            return files.FirstOrDefault(f => Relative(f).Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? files.FirstOrDefault(f => AssetName(f).Equals(Path.GetFileName(name), StringComparison.OrdinalIgnoreCase)
                                             || Path.GetFileName(f).Equals(Path.GetFileName(name), StringComparison.OrdinalIgnoreCase));
        }
        Object Load(string file, Type type)
        {
            if (!assets.TryGetValue(file, out var o) || !Object.Alive(o))
            {
                // Each file that is not a view loads as a TextAsset of its raw bytes here, whereas
                // Unity returns each asset as the type it was built as.
                o = file.EndsWith(".view.xml", StringComparison.OrdinalIgnoreCase) ? EngineViews.Load(file, "bundle:" + file)
                    : new TextAsset(File.ReadAllBytes(file)) { name = AssetName(file) };
                if (o != null) assets[file] = o;
            }
            if (o == null || type.IsInstanceOfType(o)) return o;
            if (o is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            // Art kept as a file we cannot decode (or a wrong type asked for): a blank placeholder of the asked type.
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject) || type.IsAbstract) return null;
            var key = file + "|" + type.FullName;
            if (!assets.TryGetValue(key, out var p) || !Object.Alive(p)) assets[key] = p = Resources.Placeholder(type, AssetName(file));
            return p;
        }

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type) { var f = FindFile(name); return f == null ? null : Load(f, type ?? typeof(Object)); }
        /// <summary>
        /// The load happens inside this call, before the request is returned; in Unity the asset
        /// loads in the background over later frames.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { var r = new AssetBundleRequest { asset = LoadAsset(name, type) }; r.SetDone(); return r; }
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
        public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));
        public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).Cast<T>().ToArray();
        public Object[] LoadAllAssets(Type type) => files.Select(f => Load(f, type)).Where(o => o != null && type.IsInstanceOfType(o)).ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in assets.Values) if (Object.Alive(o)) DestroyImmediate(o);
            assets.Clear();
            loaded.Remove(this);
            Destroy(this);
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
