// Stand-in for Unity's Object (UnityEngine): identity, destroy-aware null checks, Destroy, Instantiate (deep copy), FindObjectsOfType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal static readonly List<Object> others = new List<Object>();   // live objects that are neither GameObjects nor Components
        internal readonly int id = ++nextId;
        internal bool destroyed;
        internal string objName = "";

        public Object() { if (!(this is GameObject) && !(this is Component)) others.Add(this); }

        public string name { get => GetName(); set => SetName(value); }
        /// <summary>
        /// This stub keeps answering with the stored name after the object is destroyed, unlike
        /// Unity, which throws MissingReferenceException on a destroyed object.
        /// </summary>
        internal virtual string GetName() => objName;
        internal virtual void SetName(string value) => objName = value;
        public int GetInstanceID() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            return !Alive(a) && !Alive(b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj, float t = 0f) { if (!IsAsset(obj, false)) EngineCore.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { if (!IsAsset(obj, allowDestroyingAssets)) EngineCore.DestroyNow(obj); }
        static bool IsAsset(Object obj, bool allowed)
        {
            if ((object)obj == null) return true;
            var go = obj as GameObject ?? (obj as Component)?.go;
            if (allowed || go == null || !go.IsAsset) return false;
            Debug.LogError("Destroying assets is not permitted to avoid data loss.");
            return true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.sceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
        }

        public static Object Instantiate(Object original) => EngineSerial.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => EngineSerial.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => EngineSerial.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => EngineSerial.Instantiate(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => EngineSerial.Instantiate(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)EngineSerial.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)EngineSerial.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)EngineSerial.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)EngineSerial.Instantiate(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)EngineSerial.Instantiate(original, parent, false, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => (T)Live(typeof(T), false, false).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => Live(type, false, false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Live(typeof(T), false, false).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => ToArray(type, Live(type, false, false), typeof(Object));

        // An array whose element type is `type` when it fits `baseType` (so callers may cast it, as with Unity's arrays).
        internal static Object[] ToArray(Type type, IEnumerable<Object> items, Type baseType)
        {
            var list = items.ToList();
            var arr = (Object[])Array.CreateInstance(baseType.IsAssignableFrom(type) ? type : baseType, list.Count);
            for (int i = 0; i < arr.Length; i++) arr[i] = list[i];
            return arr;
        }

        // Live objects assignable to type: GameObjects and components of the scenes (active only unless includeInactive),
        // assets too when includeAssets, and the other live objects (ScriptableObjects, placeholders...).
        internal static IEnumerable<Object> Live(Type type, bool includeInactive, bool includeAssets)
        {
            bool wantGo = type.IsAssignableFrom(typeof(GameObject));
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.destroyed || (!includeAssets && go.IsAsset) || (!includeInactive && !go.activeInHierarchy)) continue;
                if (wantGo) yield return go;
                foreach (var c in go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (var o in others.ToArray())
                if (!o.destroyed && type.IsInstanceOfType(o)) yield return o;
        }
    }
}
