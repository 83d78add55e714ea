// Stand-in for Unity's Resources and TextAsset (UnityEngine): loads view files (*.view.xml, see README-views.md) and data files
// from every folder named Resources under EngineStandIn.DataRoot; art that is not there comes back as a blank placeholder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes; }
        public byte[] bytes => data;
        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
        public override string ToString() => text;
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static List<string> folders;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var type = systemTypeInstance ?? typeof(Object);
            path = path.Replace('\\', '/').Trim('/');
            var view = Cached(path, typeof(Object), () => FindFile(path, true) is string f ? EngineViews.Load(f, path) : null);
            if (view != null)
            {
                if (type.IsInstanceOfType(view)) return view;
                if (view is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                var text = Cached(path, typeof(TextAsset), () => FindFile(path, false) is string f ? new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileName(path) } : null);
                if (text != null) return text;
            }
            if (type == typeof(GameObject) || type == typeof(Object) || type == typeof(TextAsset) || typeof(Component).IsAssignableFrom(type)
                || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            // Unity's Resources.Load returns null when nothing is found at the path, but for any
            // other concrete type this stub caches and returns a blank placeholder, so such
            // callers never get the not-found null.
            return Cached(path, type, () => Placeholder(type, Path.GetFileName(path)));
        }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            // The request is already finished when it is returned, with its asset set, while
            // Unity's LoadAsync loads in the background and the request can still be pending.
            var r = new ResourceRequest { asset = Load(path, typeof(T)) };
            r.SetDone();
            return r;
        }
        /// <summary>
        /// Nothing is freed and the operation is done at once, while Unity's UnloadUnusedAssets
        /// unloads the assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.SetDone(); return op; }
        /// <summary>
        /// The body is empty, so the asset stays loaded and stays in the cache, while Unity's
        /// UnloadAsset frees its memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live(typeof(T), true, true).Cast<T>().ToArray();

        internal static void ClearCache() { cache.Clear(); folders = null; }
        internal static void Remember(string path, Object asset) => cache[path + "|" + typeof(Object).FullName] = asset;

        static Object Cached(string path, Type type, Func<Object> load)
        {
            var key = path + "|" + type.FullName;
            if (cache.TryGetValue(key, out var o) && Object.Alive(o)) return o;
            o = load();
            if (o != null) cache[key] = o;
            return o;
        }

        // A blank instance of an art type (Texture2D, Sprite, AudioClip, Material, Font, ...), named after the asset.
        internal static Object Placeholder(Type type, string name)
        {
            Object o = null;
            var ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length).FirstOrDefault();
            try
            {
                if (ctor != null)
                    o = (Object)ctor.Invoke(ctor.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
            }
            catch (Exception) { o = null; }
            if (o == null) { o = (Object)RuntimeHelpers.GetUninitializedObject(type); Object.others.Add(o); }
            o.name = name;
            return o;
        }

        static List<string> Folders()
        {
            if (folders != null) return folders;
            var root = EngineStandIn.DataRoot;
            folders = Directory.Exists(root)
                ? Directory.EnumerateDirectories(root, "Resources", SearchOption.AllDirectories).OrderBy(d => d, StringComparer.Ordinal).ToList()
                : new List<string>();
            return folders;
        }

        // The file for an asset path: the view (<path>.view.xml) or any other data file <path>.<ext>; case-insensitive fallback.
        static string FindFile(string path, bool view)
        {
            var name = Path.GetFileName(path);
            var sub = Path.GetDirectoryName(path) ?? "";
            foreach (var folder in Folders())
            {
                var dir = ResolveDir(folder, sub);
                if (dir == null) continue;
                foreach (var f in Directory.EnumerateFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var file = Path.GetFileName(f);
                    if (view ? file.Equals(name + ".view.xml", StringComparison.OrdinalIgnoreCase)
                             : Path.GetFileNameWithoutExtension(file).Equals(name, StringComparison.OrdinalIgnoreCase)
                               && !file.EndsWith(".cs") && !file.EndsWith(".meta") && !file.EndsWith(".view.xml", StringComparison.OrdinalIgnoreCase))
                        return f;
                }
            }
            return null;
        }
        static string ResolveDir(string folder, string sub)
        {
            var dir = folder;
            foreach (var part in sub.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var exact = Path.Combine(dir, part);
                if (Directory.Exists(exact)) { dir = exact; continue; }
                dir = Directory.EnumerateDirectories(dir).FirstOrDefault(d => Path.GetFileName(d).Equals(part, StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            return dir;
        }
    }

    // Builds views (see README-views.md): a GameObject hierarchy kept as a dormant asset, or a ScriptableObject asset.
    internal static class EngineViews
    {
        internal static Object Load(string file, string path)
        {
            XElement rootEl;
            try { rootEl = XDocument.Load(file).Root; }
            catch (Exception e) { Debug.LogError($"View {file}: {e.Message}"); return null; }
            if (rootEl.Name.LocalName == "GameObject")
            {
                var comps = new List<KeyValuePair<XElement, Component>>();
                var root = BuildObject(rootEl, null, comps, file);
                Resources.Remember(path, root);
                foreach (var kv in comps) SetFields(kv.Value, kv.Key, root, file);
                foreach (var kv in comps) EngineSerial.FillDefaults(kv.Value);
                return root;
            }
            var typeName = rootEl.Name.LocalName == "ScriptableObject" ? (string)rootEl.Attribute("type") : rootEl.Name.LocalName;
            var t = EngineSerial.FindType(typeName);
            if (t != null && typeof(RuntimeAnimatorController).IsAssignableFrom(t)) { var ctrl = (Object)EngineCore.Create(t); ctrl.name = (string)rootEl.Attribute("name") ?? Path.GetFileName(path); Resources.Remember(path, ctrl); SetFields(ctrl, rootEl, null, file); return ctrl; }
            if (t == null || !typeof(ScriptableObject).IsAssignableFrom(t) || t.IsAbstract) { Debug.LogError($"View {file}: '{typeName}' is not a ScriptableObject type"); return null; }
            var so = (ScriptableObject)EngineCore.Create(t);
            so.name = (string)rootEl.Attribute("name") ?? Path.GetFileName(path);
            Resources.Remember(path, so);
            SetFields(so, rootEl, null, file);
            EngineSerial.FillDefaults(so);
            EngineCore.Wake(so);
            return so;
        }

        static GameObject BuildObject(XElement el, Transform parent, List<KeyValuePair<XElement, Component>> comps, string file)
        {
            var g = new GameObject((string)el.Attribute("name") ?? "GameObject");
            if (parent == null) g.asset = true;
            else { g.transform.parentT = parent; parent.children.Add(g.transform); }
            g.SetActiveRaw((string)el.Attribute("active") != "false");
            g.tag = (string)el.Attribute("tag") ?? "Untagged";
            var layer = (string)el.Attribute("layer");
            if (layer != null) g.layer = int.TryParse(layer, out var n) ? n : LayerMask.NameToLayer(layer);
            if (el.Attribute("position") != null) g.transform.lp = (Vector3)ParseText((string)el.Attribute("position"), typeof(Vector3));
            if (el.Attribute("rotation") != null) g.transform.lr = (Quaternion)ParseText((string)el.Attribute("rotation"), typeof(Quaternion));
            if (el.Attribute("scale") != null) g.transform.ls = (Vector3)ParseText((string)el.Attribute("scale"), typeof(Vector3));
            foreach (var c in el.Elements("Component"))
            {
                var typeName = (string)c.Attribute("type");
                var t = EngineSerial.FindType(typeName);
                if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract) { Debug.LogWarning($"View {file}: unknown component type '{typeName}'"); continue; }
                var comp = t == typeof(Transform) ? g.transform : g.AttachRaw(t);
                if (comp is Behaviour b && (string)c.Attribute("enabled") == "false") b.enabledValue = false;
                comps.Add(new KeyValuePair<XElement, Component>(c, comp));
            }
            foreach (var comp in g.components.ToArray())
                foreach (RequireComponent rc in comp.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                        if (req != null && !req.IsAbstract && g.GetComponent(req) == null) g.AttachRaw(req);
            foreach (var child in el.Elements("GameObject")) BuildObject(child, g.transform, comps, file);
            return g;
        }

        static void SetFields(object target, XElement el, GameObject root, string file)
        {
            var type = target.GetType();
            foreach (var e in el.Elements())
            {
                var name = e.Name.LocalName;
                var f = EngineSerial.Fields(type).LastOrDefault(x => x.Name == name)
                        ?? EngineSerial.Fields(type).LastOrDefault(x => x.GetCustomAttributes<Serialization.FormerlySerializedAsAttribute>().Any(a => a.oldName == name));
                PropertyInfo p = null;
                for (var k = type; f == null && p == null && k != null; k = k.BaseType)
                    p = k.GetProperty(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f == null && (p == null || !p.CanWrite)) { Debug.LogWarning($"View {file}: {type.Name} has no field '{name}'"); continue; }
                try
                {
                    var value = ParseValue(e, f?.FieldType ?? p.PropertyType, root, file);
                    if (f != null) f.SetValue(target, value); else p.SetValue(target, value);
                }
                catch (Exception ex) { Debug.LogWarning($"View {file}: {type.Name}.{name}: {ex.Message}"); }
            }
        }

        static object ParseValue(XElement e, Type t, GameObject root, string file)
        {
            if ((string)e.Attribute("null") == "true") return null;
            if (e.Attribute("ref") != null) return Ref(root, (string)e.Attribute("ref"), (string)e.Attribute("component"), t, file);
            if (e.Attribute("asset") != null) return Resources.Load((string)e.Attribute("asset"), t);
            if (typeof(Object).IsAssignableFrom(t)) return null;
            var et = EngineSerial.ElementType(t);
            if (et != null)
            {
                var items = e.Elements().Select(x => ParseValue(x, et, root, file)).ToList();
                if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                var list = (System.Collections.IList)Activator.CreateInstance(t);
                foreach (var item in items) list.Add(item);
                return list;
            }
            if (t == typeof(string)) return e.Value;
            if (e.HasElements && !t.IsPrimitive && !t.IsEnum)
            {
                var obj = t.IsValueType ? Activator.CreateInstance(t) : EngineCore.Create(t);
                SetFields(obj, e, root, file);
                return obj;
            }
            return ParseText(e.Value.Trim(), t);
        }

        static object Ref(GameObject root, string path, string component, Type t, string file)
        {
            Transform tr = null;
            if (root != null)
            {
                path = path.Trim('/');
                tr = path == "" || path == "." ? root.transform : root.transform.Find(path);
                if (tr == null && (path == root.name || path.StartsWith(root.name + "/")))
                    tr = path == root.name ? root.transform : root.transform.Find(path.Substring(root.name.Length + 1));
            }
            if (tr == null) { Debug.LogWarning($"View {file}: no object at '{path}'"); return null; }
            var want = component != null ? EngineSerial.FindType(component) ?? t : t;
            if (want.IsAssignableFrom(typeof(GameObject))) return tr.gameObject;
            return tr.gameObject.GetComponent(want);
        }

        internal static object ParseText(string s, Type t)
        {
            var inv = CultureInfo.InvariantCulture;
            var under = Nullable.GetUnderlyingType(t);
            if (under != null) return s == "" ? null : ParseText(s, under);
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(bool)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(s, t, inv);
            if (!t.IsValueType) throw new FormatException($"cannot read {t.Name} from text");
            var implicitOp = t.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == t && m.GetParameters()[0].ParameterType.IsPrimitive);
            if (implicitOp != null && !s.Contains(",")) return implicitOp.Invoke(null, new[] { ParseText(s, implicitOp.GetParameters()[0].ParameterType) });
            float[] v;
            if (s.StartsWith("#"))
            {
                var hex = s.Substring(1);
                v = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToInt32(hex.Substring(i * 2, 2), 16) / 255f).ToArray();
                if (v.Length == 3) v = v.Concat(new[] { 1f }).ToArray();
                if (t == typeof(Color32)) v = v.Select(x => x * 255f).ToArray();
            }
            else v = s.Split(',').Select(x => float.Parse(x.Trim(), inv)).ToArray();
            if (t == typeof(Quaternion) && v.Length == 3) return Quaternion.Euler(v[0], v[1], v[2]);
            if (t == typeof(Color) && v.Length == 3) v = v.Concat(new[] { 1f }).ToArray();
            foreach (var ctor in t.GetConstructors())
            {
                var ps = ctor.GetParameters();
                if (ps.Length == v.Length && ps.All(p => p.ParameterType.IsPrimitive))
                    return ctor.Invoke(ps.Select((p, i) => Convert.ChangeType(v[i], p.ParameterType, inv)).ToArray());
            }
            var box = Activator.CreateInstance(t);
            var fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => f.FieldType.IsPrimitive).ToArray();
            for (int i = 0; i < v.Length && i < fields.Length; i++) fields[i].SetValue(box, Convert.ChangeType(v[i], fields[i].FieldType, inv));
            return box;
        }
    }
}
