// Stand-in for iTween and iTweenEvent: an iTween component on the target moves or shakes it frame by frame, then removes itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only these ease types exist in this stub; iTween's own EaseType also has spring and punch.
    /// </summary>
    public enum EaseType
    {
        easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
        easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
        easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
        easeInCirc, easeOutCirc, easeInOutCirc, linear,
        easeInBounce, easeOutBounce, easeInOutBounce, easeInBack, easeOutBack, easeInOutBack,
        easeInElastic, easeOutElastic, easeInOutElastic
    }

    private enum Kind { Move, Shake }

    private Kind kind;
    private Vector3 target, amount, origin;
    private float time = 1f, delay, elapsed;
    private bool isLocal, begun;
    private EaseType ease = EaseType.easeOutExpo;

    public static void MoveTo(GameObject target, Vector3 position, float time)
        => Launch(target, Kind.Move, new Hashtable { { "position", position }, { "time", time } });

    public static void MoveTo(GameObject target, Hashtable args) => Launch(target, Kind.Move, args);

    public static void ShakePosition(GameObject target, Hashtable args) => Launch(target, Kind.Shake, args);

    private static void Launch(GameObject go, Kind kind, Hashtable args)
    {
        if (!go) return;
        var values = new Dictionary<string, object>();
        // Only the time, delay, islocal, position, amount and easetype keys are read here, and all
        // other keys are ignored; iTween also reads keys such as speed, path and the oncomplete
        // callbacks.
        foreach (DictionaryEntry e in args) values[e.Key.ToString().ToLowerInvariant()] = e.Value;
        // Each call adds a new component, even if a tween is already running on the object; iTween
        // instead checks for conflicts and removes one of two overlapping tweens of the same type.
        var tween = go.AddComponent<iTween>();
        tween.kind = kind;
        if (values.TryGetValue("time", out var t)) tween.time = Convert.ToSingle(t);
        if (values.TryGetValue("delay", out var d)) tween.delay = Convert.ToSingle(d);
        if (values.TryGetValue("islocal", out var l)) tween.isLocal = Convert.ToBoolean(l);
        if (values.TryGetValue("position", out var p)) tween.target = p is Transform tr ? tr.position : (Vector3)p;
        if (values.TryGetValue("amount", out var a)) tween.amount = (Vector3)a;
        if (values.TryGetValue("easetype", out var ease))
            tween.ease = ease is EaseType et ? et : (EaseType)Enum.Parse(typeof(EaseType), ease.ToString(), true);
    }

    private Vector3 Position
    {
        get => isLocal ? transform.localPosition : transform.position;
        set { if (isLocal) transform.localPosition = value; else transform.position = value; }
    }

    private void Update()
    {
        if (delay > 0f) { delay -= Time.deltaTime; return; }
        if (!begun) { begun = true; origin = Position; }
        else elapsed += Time.deltaTime;
        float pct = time <= 0f ? 1f : Mathf.Clamp01(elapsed / time);
        if (kind == Kind.Move)
            Position = GetEasingFunction(origin, target, pct, ease);
        else if (pct < 1f)
        {
            float fade = 1f - pct;
            Position = origin + new Vector3(UnityEngine.Random.Range(-amount.x, amount.x), UnityEngine.Random.Range(-amount.y, amount.y),
                UnityEngine.Random.Range(-amount.z, amount.z)) * fade;
        }
        else Position = origin;
        if (pct >= 1f) Destroy(this);
    }

    public static float GetEasingFunction(float start, float end, float value, EaseType easeType)
        => start + (end - start) * Ease(easeType, Mathf.Clamp01(value));

    public static Vector3 GetEasingFunction(Vector3 start, Vector3 end, float value, EaseType easeType)
        => start + (end - start) * Ease(easeType, Mathf.Clamp01(value));

    // Each family is written as its ease-in curve; ease-out and ease-in-out are mirrored from it.
    private static float Ease(EaseType type, float t)
    {
        if (type == EaseType.linear) return t;
        string name = type.ToString();
        Func<float, float> easeIn = In(name.Substring(name.StartsWith("easeInOut") ? 9 : name.StartsWith("easeOut") ? 7 : 6));
        if (name.StartsWith("easeInOut")) return t < 0.5f ? easeIn(2f * t) / 2f : 1f - easeIn(2f - 2f * t) / 2f;
        if (name.StartsWith("easeOut")) return 1f - easeIn(1f - t);
        return easeIn(t);
    }

    private static Func<float, float> In(string family)
    {
        switch (family)
        {
            case "Quad": return t => t * t;
            case "Cubic": return t => t * t * t;
            case "Quart": return t => t * t * t * t;
            case "Quint": return t => t * t * t * t * t;
            case "Sine": return t => 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case "Expo": return t => t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            case "Circ": return t => 1f - Mathf.Sqrt(1f - t * t);
            case "Back": return t => t * t * (2.70158f * t - 1.70158f);
            case "Elastic": return t => t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * 2f * Mathf.PI / 0.3f);
            default: return t => 1f - BounceOut(1f - t);
        }
    }

    private static float BounceOut(float t)
    {
        const float k = 7.5625f;
        if (t < 1f / 2.75f) return k * t * t;
        if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return k * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return k * t * t + 0.9375f; }
        t -= 2.625f / 2.75f;
        return k * t * t + 0.984375f;
    }
}

// A named tween set up on an object (its values kept as fields) and played on request.
public class iTweenEvent : MonoBehaviour
{
    /// <summary>
    /// This stub has only two tween types, whereas iTweenEvent's own type list covers many more
    /// iTween methods.
    /// </summary>
    public enum TweenType { MoveTo, ShakePosition }

    public string tweenName = "";
    public TweenType type = TweenType.MoveTo;
    public float time = 1f;
    public float delay;
    public Vector3 position;
    public Vector3 amount;
    public bool islocal;
    public iTween.EaseType easetype = iTween.EaseType.easeOutExpo;

    public Dictionary<string, object> Values
    {
        get
        {
            var values = new Dictionary<string, object> { { "time", time }, { "delay", delay }, { "islocal", islocal }, { "easetype", easetype } };
            if (type == TweenType.MoveTo) values["position"] = position; else values["amount"] = amount;
            return values;
        }
    }

    public static iTweenEvent GetEvent(GameObject obj, string tweenName)
        => obj ? obj.GetComponents<iTweenEvent>().FirstOrDefault(e => e.tweenName == tweenName) : null;

    public void Play()
    {
        var args = new Hashtable();
        foreach (var kv in Values) args[kv.Key] = kv.Value;
        if (type == TweenType.MoveTo) iTween.MoveTo(gameObject, args); else iTween.ShakePosition(gameObject, args);
    }
}
