// Stand-in for Unity's GameObject (UnityEngine): components, activation, tags, layers, Find and SendMessage by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        readonly Transform tr;
        bool activeSelfValue = true;
        internal bool asset, building;   // set on a root: a loaded view (prefab asset) or a copy under construction, both dormant
        internal int sceneHandle;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            objName = name;
            sceneHandle = SceneManager.ActiveHandle;
            all.Add(this);
            tr = (Transform)AttachRaw(typeof(Transform));
        }
        public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when the tag is not defined in
        /// the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored, while Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => ActiveInTree && !Dormant;
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        public Scene scene => new Scene(tr.root.gameObject.sceneHandle);
        public bool CompareTag(string tag) => this.tag == tag;

        internal bool ActiveInTree { get { for (var t = tr; t != null; t = t.parent) if (!t.gameObject.activeSelfValue) return false; return true; } }
        internal bool IsAsset => tr.root.gameObject.asset;
        internal bool Dormant { get { var r = tr.root.gameObject; return r.asset || r.building; } }

        public void SetActive(bool value)
        {
            if (destroyed || activeSelfValue == value) return;
            activeSelfValue = value;
            EngineCore.RefreshTree(this);
        }

        internal void SetActiveRaw(bool value) => activeSelfValue = value;
        internal Component AttachRaw(Type type)
        {
            var c = (Component)EngineCore.Create(type);
            c.go = this;
            components.Add(c);
            EngineCore.Register(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (destroyed || type == null) return null;
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface) { Debug.LogError($"AddComponent: '{type}' is not a concrete component type."); return null; }
            if (type == typeof(Transform)) return tr;
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null) return null;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            var c = AttachRaw(type);
            EngineSerial.FillDefaults(c);
            EngineCore.Refresh(c);
            return c;
        }

        // Component lookups
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) { foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c; return null; }
        public Component GetComponent(string type) { foreach (var c in components) if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c; return null; }
        public T[] GetComponents<T>() => OfType<T>(components).ToArray();
        public Component[] GetComponents(Type type) => Comps(type, OfType<Component>(components).Where(type.IsInstanceOfType));

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => Tree(includeInactive).SelectMany(g => OfType<Component>(g.components)).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => OfType<T>(g.components)).ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Comps(type, Tree(includeInactive).SelectMany(g => OfType<Component>(g.components)).Where(type.IsInstanceOfType));

        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => Ancestors(includeInactive).SelectMany(g => OfType<Component>(g.components)).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Ancestors(includeInactive).SelectMany(g => OfType<T>(g.components)).ToArray();

        static Component[] Comps(Type type, IEnumerable<Component> items) => (Component[])ToArray(type, items, typeof(Component));
        static IEnumerable<T> OfType<T>(List<Component> list) { foreach (var c in list.ToArray()) if (!c.destroyed && c is T t) yield return t; }

        // Depth-first: this object, then its children; inactive branches are skipped unless includeInactive (prefab assets count as active).
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !ActiveInTree) yield break;
            yield return this;
            foreach (var child in tr.children.ToArray())
                foreach (var g in child.gameObject.Tree(includeInactive)) yield return g;
        }
        IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = tr; t != null; t = t.parent)
                if (includeInactive || t.gameObject.ActiveInTree) yield return t.gameObject;
        }

        // Finding scene objects
        static IEnumerable<GameObject> Live => all.ToArray().Where(g => !g.destroyed && g.activeInHierarchy);
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (!name.Contains('/')) return Live.FirstOrDefault(g => g.name == name);
            bool rooted = name.StartsWith("/");
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var g in Live.Where(g => g.name == parts[0] && (!rooted || g.tr.parent == null)))
            {
                if (parts.Length == 1) return g;
                var t = g.tr.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        /// <summary>
        /// A tag that is not defined just gives an empty array here, while Unity throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Live.Where(g => g.tag == tag).ToArray();

        /// <summary>
        /// No mesh is assigned, and a component is skipped when its type is missing from this
        /// assembly, while Unity always adds all three and gives the filter the built-in primitive
        /// mesh.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var collider = type == PrimitiveType.Sphere ? "SphereCollider" : type == PrimitiveType.Capsule ? "CapsuleCollider" : type == PrimitiveType.Plane || type == PrimitiveType.Quad ? "MeshCollider" : "BoxCollider";
            foreach (var n in new[] { "MeshFilter", "MeshRenderer", collider })
            {
                var t = typeof(GameObject).Assembly.GetType("UnityEngine." + n);
                if (t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) go.AddComponent(t);
            }
            return go;
        }

        // Messages
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) => Send(new[] { this }, methodName, value, options);
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Send(new[] { this }.Concat(Tree(false).Skip(1)).ToList(), methodName, parameter, options);
        public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Send(Ancestors(true).ToList(), methodName, value, options);

        void Send(IEnumerable<GameObject> targets, string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var g in targets)
                foreach (var c in OfType<Component>(g.components))
                {
                    var m = EngineCore.FindMessage(c.GetType(), methodName, value);
                    if (m == null) continue;
                    received = true;
                    EngineCore.Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }
}
