// Stand-in for NGUI's EventDelegate: a C# callback or a named method on a MonoBehaviour (with parameters), executed by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [Serializable]
    public class Parameter
    {
        public UnityEngine.Object obj;
        public string field;
        object mValue;
        public Parameter() { }
        public Parameter(UnityEngine.Object obj, string field) { this.obj = obj; this.field = field; }
        public Parameter(object value) { mValue = value; }

        public object value
        {
            get
            {
                if (mValue != null) return mValue;
                if (obj == null || string.IsNullOrEmpty(this.field)) return obj;
                var t = obj.GetType();
                const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                var fi = t.GetField(this.field, F);
                if (fi != null) return fi.GetValue(obj);
                var pi = t.GetProperty(this.field, F);
                return pi != null ? pi.GetValue(obj) : null;
            }
            set { mValue = value; }
        }
    }

    public MonoBehaviour target;
    public string methodName;
    public Parameter[] parameters;
    public bool oneShot;
    [NonSerialized] Callback mCallback;

    public EventDelegate() { }
    public EventDelegate(Callback call) { mCallback = call; }
    public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

    /// <summary>
    /// Only delegates built from a Callback can match, so Add and Remove never find one made from a
    /// target and method name; NGUI also matches a callback against a delegate's stored target and
    /// method name.
    /// </summary>
    bool Matches(Callback call) => mCallback != null && mCallback.Equals(call);

    public bool Execute()
    {
        if (mCallback != null) { mCallback(); return true; }
        if (target == null || string.IsNullOrEmpty(methodName)) return false;
        MethodInfo method = null;
        for (var t = target.GetType(); t != null && method == null; t = t.BaseType)
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (m.Name == methodName) { method = m; break; }
        if (method == null) { Debug.LogError("EventDelegate: " + target.GetType().Name + " has no method " + methodName); return false; }
        var ps = method.GetParameters();
        var args = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            object v = parameters != null && i < parameters.Length && parameters[i] != null ? parameters[i].value : null;
            if (v == null && ps[i].ParameterType.IsValueType) v = Activator.CreateInstance(ps[i].ParameterType);
            args[i] = v;
        }
        object result = null;
        try { result = method.Invoke(target, args); }
        catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        // A method that is a coroutine runs as one on its target.
        if (result is System.Collections.IEnumerator routine) target.StartCoroutine(routine);
        return true;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var del in list.ToArray())
        {
            if (del == null || !list.Contains(del)) continue;
            // A one-shot delegate leaves the list before it runs, so it is gone even if it throws;
            // NGUI's Execute removes it only after running it.
            if (del.oneShot) list.Remove(del);
            del.Execute();
        }
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        list.Clear();
        var del = new EventDelegate(callback);
        list.Add(del);
        return del;
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) => Add(list, callback, false);

    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (var d in list) if (d != null && d.Matches(callback)) return d;
        var del = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(del);
        return del;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; i++)
            if (list[i] != null && list[i].Matches(callback)) { list.RemoveAt(i); return true; }
        return false;
    }
}
