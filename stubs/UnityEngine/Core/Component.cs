// Stand-in for Unity's Component, Behaviour, MonoBehaviour and ScriptableObject (UnityEngine): lookups, enabled state, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started, enabledState;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        internal override string GetName() => go != null ? go.name : base.GetName();
        internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }
        /// <summary>
        /// Only compares the strings, so an undefined tag just gives false here, where Unity
        /// reports that the tag is not defined.
        /// </summary>
        public bool CompareTag(string tag) => go.tag == tag;

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public Component GetComponent(string type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => go.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => go.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => go.GetComponentInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName) => go.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => go.BroadcastMessage(methodName, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.BroadcastMessage(methodName, parameter, options);
        public void SendMessageUpwards(string methodName) => go.SendMessageUpwards(methodName);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => go.SendMessageUpwards(methodName, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessageUpwards(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        public bool enabled { get => enabledValue; set { if (enabledValue == value) return; enabledValue = value; EngineCore.Refresh(this); } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineCore.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = EngineCore.FindMessage(GetType(), methodName, value);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var routine = (IEnumerator)EngineCore.Invoke(this, m, m.GetParameters().Length == 0 ? null : new[] { value });
            return routine == null ? null : EngineCore.StartCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(Coroutine routine) => EngineCore.StopCoroutines(c => c == routine && c.owner == this);
        public void StopCoroutine(IEnumerator routine) => EngineCore.StopCoroutines(c => c.owner == this && c.root == routine);
        public void StopCoroutine(string methodName) => EngineCore.StopCoroutines(c => c.owner == this && c.methodName == methodName);
        public void StopAllCoroutines() => EngineCore.StopCoroutines(c => c.owner == this);

        public void Invoke(string methodName, float time) => EngineCore.AddInvoke(this, methodName, time, -1f);
        /// <summary>
        /// A negative repeatRate becomes a single call here, because the invoke loop repeats only
        /// for a rate above zero, while Unity throws for a negative rate.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineCore.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineCore.invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => EngineCore.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        public bool IsInvoking() => EngineCore.invokes.Exists(i => i.owner == this);
        public bool IsInvoking(string methodName) => EngineCore.invokes.Exists(i => i.owner == this && i.method == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className) => CreateInstance(EngineSerial.FindType(className));
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            var so = (ScriptableObject)EngineCore.Create(type);
            EngineSerial.FillDefaults(so);
            EngineCore.Wake(so);
            return so;
        }
    }
}
