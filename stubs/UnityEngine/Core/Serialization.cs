// Stand-in for Unity's serialization (UnityEngine): which fields count as serialized, default filling, Instantiate's deep copy, type lookup by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class EngineSerial
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly HashSet<Type> core = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(GameObject), typeof(Transform) };
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        static bool gameLoaded;

        // Instance fields from the type up to (not including) the engine's core classes, base-class fields first.
        internal static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var fs)) return fs;
            var chain = new List<Type>();
            for (var k = t; k != null && k != typeof(object) && !core.Contains(k); k = k.BaseType) chain.Insert(0, k);
            return fieldCache[t] = chain.SelectMany(k => k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)).ToArray();
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;

        // Unity's rule: public or [SerializeField], not [NonSerialized], not readonly, of a serializable type.
        internal static bool IsSerialized(FieldInfo f) => !f.IsInitOnly && !f.IsNotSerialized && !f.IsLiteral
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType);
        // Instantiate copies the serialized fields, and every non-delegate field of the stand-ins (their state lives in fields).
        static bool Copied(FieldInfo f) => IsSerialized(f) || (f.DeclaringType.Assembly == stubs && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType));

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return Nullable.GetUnderlyingType(t) == null && !t.IsPointer;
            var e = ElementType(t);
            if (e != null) return (!t.IsArray || t.GetArrayRank() == 1) && ElementType(e) == null && IsSerializableType(e);
            return IsPlainSerializableClass(t);
        }
        internal static bool IsPlainSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t != typeof(string)
            && !t.ContainsGenericParameters && (t.Namespace == null || !t.Namespace.StartsWith("System"))
            && (t.IsDefined(typeof(SerializableAttribute), false) || (t.Assembly == stubs && t.GetConstructor(Type.EmptyTypes) != null && !typeof(IEnumerable).IsAssignableFrom(t)));

        // A null serialized field of array, List<T>, string or serializable class type becomes empty / a new instance.
        internal static void FillDefaults(object obj) => Fill(obj, 0, new HashSet<Type>());
        static void Fill(object obj, int depth, HashSet<Type> chain)
        {
            // A field whose type is already being filled higher up this path stays null, and
            // nesting stops past depth 7; Unity instead creates nested plain objects down to its
            // serialization depth limit of 10, repeated types included.
            if (obj == null || depth > 7) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (!IsSerialized(f)) continue;
                var ft = f.FieldType;
                var v = f.GetValue(obj);
                if (v == null)
                {
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (IsList(ft)) v = Activator.CreateInstance(ft);
                    else if (IsPlainSerializableClass(ft) && !chain.Contains(ft)) v = EngineCore.Create(ft);
                    if (v == null) continue;
                    f.SetValue(obj, v);
                }
                var et = ElementType(ft);
                if (et != null && IsPlainSerializableClass(et) && !chain.Contains(et) && v is IList list)
                {
                    chain.Add(et);
                    for (int i = 0; i < list.Count; i++) { if (list[i] == null) list[i] = EngineCore.Create(et); Fill(list[i], depth + 1, chain); }
                    chain.Remove(et);
                }
                else if (IsPlainSerializableClass(ft) && !chain.Contains(ft))
                {
                    chain.Add(ft); Fill(v, depth + 1, chain); chain.Remove(ft);
                }
            }
        }

        // ---- deep copy ----
        static readonly object Skip = new object();
        internal static void CopyInto(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType()))
            {
                if (!Copied(f)) continue;
                var v = CopyValue(f.GetValue(src), map);
                if (v != Skip) f.SetValue(dst, v);
            }
        }
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (t.IsValueType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum) { var c = CopyValue(f.GetValue(v), map); f.SetValue(v, c == Skip ? null : c); }
                return v;   // v is a boxed copy already
            }
            if (map.TryGetValue(v, out var done)) return done;
            if (typeof(Delegate).IsAssignableFrom(t)) return Skip;
            if (t.IsArray)
            {
                var a = (Array)v;
                if (a.Rank != 1) return a.Clone();
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = n;
                for (int i = 0; i < a.Length; i++) { var c = CopyValue(a.GetValue(i), map); n.SetValue(c == Skip ? null : c, i); }
                return n;
            }
            if (IsList(t))
            {
                var n = (IList)Activator.CreateInstance(t);
                map[v] = n;
                foreach (var item in (IList)v) { var c = CopyValue(item, map); n.Add(c == Skip ? null : c); }
                return n;
            }
            if (v is IDictionary d && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var n = (IDictionary)Activator.CreateInstance(t);
                map[v] = n;
                foreach (DictionaryEntry kv in d) { var val = CopyValue(kv.Value, map); n[CopyValue(kv.Key, map)] = val == Skip ? null : val; }
                return n;
            }
            if (IsPlainSerializableClass(t))
            {
                var n = EngineCore.Create(t);
                // The map gives fields that shared one plain object in the source one shared copy
                // in the clone; Unity's serializer stores such objects inline, so after a real
                // Instantiate each field holds its own instance.
                map[v] = n;
                CopyInto(v, n, map);
                return n;
            }
            return v;
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var clone = (Object)EngineCore.Create(original.GetType());
                if (!Object.others.Contains(clone)) Object.others.Add(clone);
                map[original] = clone;
                CopyInto(original, clone, map);
                clone.name = original.name + "(Clone)";
                if (clone is ScriptableObject so) { FillDefaults(so); EngineCore.Wake(so); }
                return clone;
            }
            var root = Build(srcGo, map);
            root.building = true;
            root.name = srcGo.name + "(Clone)";
            foreach (var kv in map.ToArray())
                if (kv.Key is Component sc && !(sc is Transform))
                {
                    CopyInto(sc, kv.Value, map);
                    if (sc is Behaviour sb) ((Behaviour)kv.Value).enabledValue = sb.enabledValue;
                    FillDefaults(kv.Value);
                }
            Transform t = root.transform, st = srcGo.transform;
            if (pos.HasValue) { t.Reparent(parent, false, false); t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent != null && !worldStays) t.Reparent(parent, false, false);
            else { t.lp = st.position; t.lr = st.rotation; t.Reparent(parent, true, false); }
            root.sceneHandle = SceneManager.ActiveHandle;
            root.building = false;
            EngineCore.RefreshTree(root);
            return (Object)map[original];
        }
        static GameObject Build(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            g.SetActiveRaw(src.activeSelf);
            map[src] = g;
            map[src.transform] = g.transform;
            g.transform.lp = src.transform.lp; g.transform.lr = src.transform.lr; g.transform.ls = src.transform.ls;
            foreach (var c in src.components.ToArray())
                if (!c.destroyed && !(c is Transform)) map[c] = g.AttachRaw(c.GetType());
            foreach (var child in src.transform.children.ToArray())
            {
                if (child.destroyed) continue;
                var cg = Build(child.gameObject, map);
                cg.transform.parentT = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        // ---- types by name (full or short) over the loaded assemblies, the game's first ----
        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (typeCache.TryGetValue(name, out var t)) return t;
            if (!gameLoaded) { gameLoaded = true; try { Assembly.Load("Assembly-CSharp"); } catch { } }
            var asms = AppDomain.CurrentDomain.GetAssemblies()
                .OrderBy(a => a.GetName().Name == "Assembly-CSharp" ? 0 : a == stubs ? 1 : 2).ToList();
            t = asms.Select(a => a.GetType(name, false)).FirstOrDefault(x => x != null);
            if (t == null)
                foreach (var a in asms)
                {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    t = types.FirstOrDefault(x => x.Name == name || x.FullName == name || x.FullName?.Replace('+', '.') == name);
                    if (t != null) break;
                }
            return typeCache[name] = t;
        }
    }
}
