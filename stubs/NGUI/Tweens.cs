// Stand-in for NGUI's tweens (UITweener, TweenPosition/Alpha/Scale/Rotation/Color, UIPlayTween) and small animation scripts
// (AnimatedAlpha, AnimatedColor, TypewriterEffect, Spin): they advance frame by frame with the engine's Time and fire onFinished.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
}

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
    public enum Style { Once, Loop, PingPong }
    public enum TargetType { Self, RelativeZ }

    public static UITweener current;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;
    public bool steeperCurves;
    public int tweenGroup;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    // What the tween moves: `target` (this object when unset); RelativeZ moves only its z angle.
    public GameObject target;
    public TargetType targetType = TargetType.Self;

    [NonSerialized] bool mStarted;
    [NonSerialized] float mDelayLeft;
    [NonSerialized] float mAmountPerDelta = 1000f;
    [NonSerialized] float mFactor;

    protected Transform TargetTransform => (target != null ? target : gameObject).transform;
    protected GameObject TargetObject => target != null ? target : gameObject;

    public float Duration { get { return duration; } set { duration = value; } }
    public float AccumulatedDelay => delay;

    static float AmountFor(float d) => d > 0f ? 1f / d : 1000f;

    float amountPerDelta
    {
        get
        {
            float a = AmountFor(duration);
            if (Mathf.Abs(mAmountPerDelta) != a) mAmountPerDelta = mAmountPerDelta < 0f ? -a : a;
            return mAmountPerDelta;
        }
    }

    public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

    public AnimationOrTween.Direction direction => amountPerDelta < 0f ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward;

    void Update()
    {
        float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (!mStarted) { mStarted = true; mDelayLeft = delay; }
        if (mDelayLeft > 0f)
        {
            mDelayLeft -= dt;
            if (mDelayLeft > 0f) return;
            dt = -mDelayLeft;
            mDelayLeft = 0f;
        }
        float step = amountPerDelta;
        mFactor += duration == 0f ? (step < 0f ? -1f : 1f) : step * dt;

        if (style == Style.Loop)
        {
            if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
            else if (mFactor < 0f) mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f) { mFactor = 1f - (mFactor - Mathf.Floor(mFactor)); mAmountPerDelta = -mAmountPerDelta; }
            else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= Mathf.Floor(mFactor); mAmountPerDelta = -mAmountPerDelta; }
        }

        if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            var before = current;
            current = this;
            try { EventDelegate.Execute(onFinished); }
            finally { current = before; }
        }
        else Sample(mFactor, false);
    }

    // Applies the tween at factor 0..1 through its method and curve.
    protected void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        const float PI2 = Mathf.PI * 2f;
        switch (method)
        {
            case Method.EaseIn:
                val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
                if (steeperCurves) val *= val;
                break;
            case Method.EaseOut:
                val = Mathf.Sin(0.5f * Mathf.PI * val);
                if (steeperCurves) { val = 1f - val; val = 1f - val * val; }
                break;
            case Method.EaseInOut:
                val -= Mathf.Sin(val * PI2) / PI2;
                if (steeperCurves)
                {
                    val = val * 2f - 1f;
                    float sign = Mathf.Sign(val);
                    val = 1f - Mathf.Abs(val);
                    val = 1f - val * val;
                    val = sign * val * 0.5f + 0.5f;
                }
                break;
            case Method.BounceIn: val = 1f - Bounce(1f - val); break;
            case Method.BounceOut: val = Bounce(val); break;
        }
        OnUpdate(animationCurve != null && animationCurve.length > 0 ? animationCurve.Evaluate(val) : val, isFinished);
    }

    static float Bounce(float v)
    {
        if (v < 1f / 2.75f) return 7.5625f * v * v;
        if (v < 2f / 2.75f) { v -= 1.5f / 2.75f; return 7.5625f * v * v + 0.75f; }
        if (v < 2.5f / 2.75f) { v -= 2.25f / 2.75f; return 7.5625f * v * v + 0.9375f; }
        v -= 2.625f / 2.75f;
        return 7.5625f * v * v + 0.984375f;
    }

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    public void Play(bool forward = true)
    {
        mAmountPerDelta = Mathf.Abs(amountPerDelta);
        if (!forward) mAmountPerDelta = -mAmountPerDelta;
        enabled = true;
    }

    // Back to the start of the current direction (0 forward, 1 reverse), delay included.
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = amountPerDelta < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }

    public void Toggle()
    {
        mAmountPerDelta = mFactor > 0f ? -amountPerDelta : Mathf.Abs(amountPerDelta);
        enabled = true;
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    /// <summary>
    /// These are empty here, and none of the tweens below override them, so calling them changes
    /// nothing. NGUI's tweens override them to copy the target's current value into from or to.
    /// </summary>
    public virtual void SetStartToCurrentValue() { }
    public virtual void SetEndToCurrentValue() { }

    // Gets (or adds) the tween of type T on go and starts it afresh over the duration (earlier onFinished callbacks dropped).
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = null;
        foreach (var t in go.GetComponents<T>())
            if (t != null && t.GetType() == typeof(T) && t.tweenGroup == 0) { comp = t; break; }
        if (comp == null) comp = go.AddComponent<T>();
        comp.mStarted = false;
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.mAmountPerDelta = Mathf.Abs(AmountFor(duration));
        comp.style = Style.Once;
        comp.animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
        comp.onFinished.Clear();
        comp.enabled = true;
        return comp;
    }

    protected static T Finish<T>(T comp, float duration, AnimationCurve curve) where T : UITweener
    {
        if (curve != null) comp.animationCurve = curve;
        if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
        return comp;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace;
    public bool dontTweenY;
    public bool dontTweenZ;

    public Vector3 value
    {
        get { return worldSpace ? TargetTransform.position : TargetTransform.localPosition; }
        set { if (worldSpace) TargetTransform.position = value; else TargetTransform.localPosition = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        var v = from * (1f - factor) + to * factor;
        if (dontTweenY || dontTweenZ)
        {
            var cur = value;
            if (dontTweenY) v.y = cur.y;
            if (dontTweenZ) v.z = cur.z;
        }
        value = v;
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, AnimationCurve curve)
    {
        var comp = Begin<TweenPosition>(go, duration);
        comp.worldSpace = false;
        comp.from = comp.value;
        comp.to = pos;
        return Finish(comp, duration, curve);
    }
}

public class TweenAlpha : UITweener
{
    [Range(0f, 1f)] public float from = 1f;
    [Range(0f, 1f)] public float to = 1f;

    UIRect Rect => TargetObject.GetComponent<UIRect>();

    public float value
    {
        get { var r = Rect; return r != null ? r.alpha : 1f; }
        set { var r = Rect; if (r != null) r.alpha = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha, AnimationCurve curve)
    {
        var comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        return Finish(comp, duration, curve);
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return TargetTransform.localScale; } set { TargetTransform.localScale = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        var comp = Begin<TweenScale>(go, duration);
        comp.from = comp.value;
        comp.to = scale;
        return Finish(comp, duration, null);
    }
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool quaternionLerp;

    public Quaternion value { get { return TargetTransform.localRotation; } set { TargetTransform.localRotation = value; } }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (targetType == TargetType.RelativeZ)
        {
            var e = TargetTransform.localEulerAngles;
            e.z = Mathf.Lerp(from.z, to.z, factor);
            TargetTransform.localEulerAngles = e;
        }
        else value = quaternionLerp
            ? Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), factor)
            : Quaternion.Euler(new Vector3(Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor)));
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    UIWidget Widget => TargetObject.GetComponent<UIWidget>();

    public Color value
    {
        get { var w = Widget; return w != null ? w.color : Color.white; }
        set { var w = Widget; if (w != null) w.color = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }
}

// Plays the tweens of one group on a target (and optionally its children).
public class UIPlayTween : MonoBehaviour
{
    public GameObject tweenTarget;
    public int tweenGroup;
    public AnimationOrTween.Direction playDirection = AnimationOrTween.Direction.Forward;
    public bool resetOnPlay;
    public bool includeChildren;

    /// <summary>
    /// Tweens start only when this method is called. NGUI's UIPlayTween also plays by itself on its
    /// trigger, which is a click by default, and can enable an inactive target before playing. This
    /// stub does neither: an inactive target just returns.
    /// </summary>
    public void Play(bool forward)
    {
        var go = tweenTarget != null ? tweenTarget : gameObject;
        if (!go.activeInHierarchy) return;
        var tweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
        foreach (var tw in tweens)
        {
            if (tw.tweenGroup != tweenGroup) continue;
            if (playDirection == AnimationOrTween.Direction.Toggle) { tw.Toggle(); continue; }
            bool fwd = forward == (playDirection == AnimationOrTween.Direction.Forward);
            tw.Play(fwd);
            if (resetOnPlay) tw.ResetToBeginning();
        }
    }
}

// Applies its alpha to the widget or panel on its object every frame (animation-driven in NGUI).
public class AnimatedAlpha : MonoBehaviour
{
    [Range(0f, 1f)] public float alpha = 1f;
    void OnEnable() { LateUpdate(); }
    void LateUpdate()
    {
        var r = GetComponent<UIRect>();
        if (r != null) r.alpha = alpha;
    }
}

// Applies its color to the widget on its object every frame (animation-driven in NGUI).
public class AnimatedColor : MonoBehaviour
{
    public Color color = Color.white;
    void OnEnable() { LateUpdate(); }
    void LateUpdate()
    {
        var w = GetComponent<UIWidget>();
        if (w != null) w.color = color;
    }
}

// Reveals its label's text a few characters per second; when all is shown it fires onFinished and removes itself.
public class TypewriterEffect : MonoBehaviour
{
    public static TypewriterEffect current;

    public int charsPerSecond = 20;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    [NonSerialized] UILabel mLabel;
    [NonSerialized] string mFullText;
    [NonSerialized] float mShown;
    [NonSerialized] bool mDone;

    void Update()
    {
        if (mDone) return;
        if (mLabel == null)
        {
            mLabel = GetComponent<UILabel>();
            if (mLabel == null) { End(); return; }
            mFullText = mLabel.text ?? "";
            mShown = 0f;
        }
        // The reveal advances with scaled Time.deltaTime, so it halts while Time.timeScale is 0.
        // NGUI's TypewriterEffect times its characters with RealTime, which keeps running at any
        // time scale.
        mShown += Mathf.Max(1, charsPerSecond) * Time.deltaTime;
        int visible = Mathf.Min(Mathf.FloorToInt(mShown), VisibleLength(mFullText));
        if (visible >= VisibleLength(mFullText)) { End(); return; }
        mLabel.text = Prefix(mFullText, visible);
    }

    // Shows the whole text at once and finishes.
    public void End()
    {
        if (mDone) return;
        mDone = true;
        if (mLabel != null && mFullText != null) mLabel.text = mFullText;
        var before = current;
        current = this;
        try { EventDelegate.Execute(onFinished); }
        finally { current = before; }
        Destroy(this);
    }

    bool Encoded => mLabel != null && mLabel.supportEncoding;

    // Length of the text counting no [..] colour/style tags.
    int VisibleLength(string s)
    {
        int n = 0;
        for (int i = 0; i < s.Length; i++) { int tag = TagLength(s, i); if (tag > 0) i += tag - 1; else n++; }
        return n;
    }

    string Prefix(string s, int visible)
    {
        var sb = new StringBuilder();
        for (int i = 0, n = 0; i < s.Length && n < visible; i++)
        {
            int tag = TagLength(s, i);
            if (tag > 0) { sb.Append(s, i, tag); i += tag - 1; }
            else { sb.Append(s[i]); n++; }
        }
        return sb.ToString();
    }

    int TagLength(string s, int i)
    {
        if (!Encoded || s[i] != '[') return 0;
        int close = s.IndexOf(']', i);
        if (close < 0) return 0;
        int len = close - i + 1;
        string inner = s.Substring(i + 1, len - 2);
        if (inner == "-" || inner == "b" || inner == "/b" || inner == "i" || inner == "/i" || inner == "u" || inner == "/u" || inner == "s" || inner == "/s" || inner == "sub" || inner == "/sub" || inner == "sup" || inner == "/sup" || inner == "/url") return len;
        if (inner.StartsWith("url=")) return len;
        if (inner.Length == 6 || inner.Length == 8)
        {
            foreach (char c in inner) if (!Uri.IsHexDigit(c)) return 0;
            return len;
        }
        return 0;
    }
}

// Rotates its object by rotationsPerSecond (turns per second on each axis); totalTime counts the time spun.
public class Spin : MonoBehaviour
{
    public Vector3 rotationsPerSecond = new Vector3(0f, 0.1f, 0f);
    public bool ignoreTimeScale;
    public float totalTime;

    void Update()
    {
        float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        totalTime += dt;
        // This always sets the transform, even on an object with a Rigidbody. NGUI's Spin turns an
        // attached Rigidbody through MoveRotation instead.
        if (dt != 0f) transform.localRotation = transform.localRotation * Quaternion.Euler(rotationsPerSecond * (dt * 360f));
    }

    public void SetRotationsPerSecond(Vector3 rps) { rotationsPerSecond = rps; }

    public void ZeroRotation() { transform.localRotation = Quaternion.identity; }
}
