// Stand-in for NGUI's input side (UICamera event delivery, UIButton, UIInput, UIToggle, UIProgressBar/UISlider/UIScrollBar, UIPopupList).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 delta;
        public Vector2 totalDelta;
    }

    internal static readonly List<UICamera> list = new List<UICamera>();

    public static UICamera current;
    public static int currentTouchID = -100;
    public static MouseOrTouch currentTouch;
    public static RaycastHit lastHit;
    public static GameObject fallThrough;

    static GameObject mHover, mSelected;

    static UICamera()
    {
        EngineStandIn.Resetting += () =>
        {
            list.Clear(); current = null; currentTouchID = -100; currentTouch = null;
            lastHit = default(RaycastHit); fallThrough = null; mHover = mSelected = null;
        };
    }

    public static Camera mainCamera
    {
        get
        {
            foreach (var c in list) { var cam = c.GetComponent<Camera>(); if (cam != null) return cam; }
            // With no UICamera enabled, this stub falls back to Camera.main, unlike NGUI, which
            // gives null there.
            return Camera.main;
        }
    }

    // Setting it sends OnHover(false) to the old object and OnHover(true) to the new one.
    public static GameObject hoveredObject
    {
        get { return mHover; }
        set
        {
            if (mHover == value) return;
            var old = mHover;
            mHover = value;
            if (old != null) Notify(old, "OnHover", false);
            if (value != null) Notify(value, "OnHover", true);
        }
    }

    // Setting it sends OnSelect(false) to the old object and OnSelect(true) to the new one.
    public static GameObject selectedObject
    {
        get { return mSelected; }
        set
        {
            if (mSelected == value) return;
            var old = mSelected;
            mSelected = value;
            if (old != null) Notify(old, "OnSelect", false);
            if (value != null) Notify(value, "OnSelect", true);
        }
    }

    void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    void OnDisable() { list.Remove(this); }

    // Calls funcName on every script of an active go, as Unity's SendMessage (DontRequireReceiver) does;
    // outside a touch it is delivered as from the left mouse button (touch id -1).
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        bool outside = currentTouch == null;
        var prevCam = current;
        var prevId = currentTouchID;
        if (outside)
        {
            currentTouch = new MouseOrTouch();
            currentTouchID = -1;
            if (current == null && list.Count > 0) current = list[0];
        }
        try
        {
            foreach (var mb in go.GetComponents<MonoBehaviour>())
                if (mb != null) Invoke(mb, funcName, obj);
        }
        finally
        {
            if (outside) { currentTouch = null; currentTouchID = prevId; current = prevCam; }
        }
    }

    static void Invoke(MonoBehaviour mb, string funcName, object obj)
    {
        const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (var m in t.GetMethods(F))
            {
                if (m.Name != funcName) continue;
                var ps = m.GetParameters();
                object[] args;
                if (ps.Length == 0) args = null;
                else if (ps.Length == 1 && (obj == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(obj))) args = new[] { obj };
                else continue;
                try { m.Invoke(mb, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }
    }
}

public class UIButton : MonoBehaviour
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public static UIButton current;

    public GameObject tweenTarget;
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.grey;
    public List<EventDelegate> onClick = new List<EventDelegate>();

    [SerializeField] bool mIsEnabled = true;
    [NonSerialized] bool mInit;
    [NonSerialized] Color mDefaultColor;
    [NonSerialized] State mState = State.Normal;

    UIWidget TargetWidget => (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UIWidget>();

    void Init()
    {
        if (mInit) return;
        mInit = true;
        if (tweenTarget == null) tweenTarget = gameObject;
        var w = TargetWidget;
        mDefaultColor = w != null ? w.color : Color.white;
    }

    public Color defaultColor
    {
        get { Init(); return mDefaultColor; }
        set { Init(); mDefaultColor = value; if (mState == State.Normal) ApplyColor(); }
    }

    // Enabled when the script is, nobody switched it off, and its collider (if any) is on.
    public bool isEnabled
    {
        get
        {
            if (!enabled || !mIsEnabled) return false;
            var col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            mIsEnabled = value;
            var col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
            SetState(value ? State.Normal : State.Disabled);
        }
    }

    void SetState(State s)
    {
        Init();
        mState = s;
        ApplyColor();
    }

    void ApplyColor()
    {
        var w = TargetWidget;
        if (w == null) return;
        // The colour is set at once here, while NGUI's button tweens the widget toward it over its
        // duration.
        w.color = mState == State.Hover ? hover : mState == State.Pressed ? pressed : mState == State.Disabled ? disabledColor : mDefaultColor;
    }

    void Start() { Init(); if (!isEnabled) SetState(State.Disabled); }

    protected virtual void OnHover(bool isOver) { if (isEnabled) SetState(isOver ? State.Hover : State.Normal); }
    protected virtual void OnPress(bool isPressed) { if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal); }

    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}

public class UIInput : MonoBehaviour
{
    public static UIInput current;

    public UILabel label;
    public string defaultText = "";
    public int characterLimit;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] protected string mValue = "";

    protected virtual void Awake()
    {
        if (label == null) label = GetComponentInChildren<UILabel>();
    }

    void Start() { UpdateLabel(); }

    // Return (or keypad Enter) submits the selected input.
    void Update()
    {
        // Only Return and keypad Enter are read here. Typed characters never reach value, whereas
        // NGUI's input appends them while it is selected.
        if (isSelected && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))) Submit();
    }

    // Setting it trims to characterLimit, shows it on the label and fires onChange.
    public string value
    {
        get { return mValue; }
        set
        {
            value = value ?? "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (value == mValue) return;
            mValue = value;
            UpdateLabel();
            Fire(onChange);
        }
    }

    public string text { get { return value; } set { this.value = value; } }

    public bool isSelected
    {
        get { return UICamera.selectedObject == gameObject; }
        set
        {
            if (value) UICamera.selectedObject = gameObject;
            else if (isSelected) UICamera.selectedObject = null;
        }
    }

    public void Submit() { Fire(onSubmit); }

    void UpdateLabel()
    {
        if (label != null) label.text = string.IsNullOrEmpty(mValue) && !isSelected ? defaultText : mValue;
    }

    protected virtual void OnSelect(bool isSelected) { UpdateLabel(); }

    void Fire(List<EventDelegate> list)
    {
        if (current != null) return;
        current = this;
        try { EventDelegate.Execute(list); }
        finally { current = null; }
    }
}

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;
    internal static readonly List<UIToggle> list = new List<UIToggle>();

    public int group;
    public UIWidget activeSprite;
    public bool startsActive;
    public bool optionCanBeNone;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [NonSerialized] bool mIsActive;
    [NonSerialized] bool mStarted;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set { if (!mStarted) startsActive = value; else if (group == 0 || value || optionCanBeNone) Set(value); }
    }

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }

    void Start()
    {
        if (mStarted) return;
        mStarted = true;
        mIsActive = !startsActive;
        Set(startsActive);
    }

    void OnClick() { if (enabled) value = !value; }

    void Set(bool state)
    {
        if (state == mIsActive) return;
        if (state && group != 0)
            foreach (var t in list.ToArray())
                if (t != this && t.group == group && t.mIsActive) t.Set(false);
        mIsActive = state;
        // The alpha jumps at once here, while NGUI's toggle fades the sprite with a tween unless
        // instantTween is set.
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
        if (current != null) return;
        current = this;
        try { EventDelegate.Execute(onChange); }
        finally { current = null; }
    }
}

public class UIProgressBar : MonoBehaviour
{
    public static UIProgressBar current;

    public int numberOfSteps;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] protected float mValue = 1f;

    // Clamped to 0..1 and snapped to numberOfSteps; a change fires onChange.
    public float value
    {
        get { return numberOfSteps > 1 ? Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : mValue; }
        set
        {
            float before = this.value;
            // Only the number and onChange are affected here. No foreground or thumb widget is
            // resized or moved, as NGUI's bar does.
            mValue = Mathf.Clamp01(value);
            if (before == this.value || current != null) return;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = null; }
        }
    }
}

public class UISlider : UIProgressBar { }

public class UIScrollBar : UISlider
{
    [SerializeField] float mSize = 1f;
    public float barSize { get { return mSize; } set { mSize = Mathf.Clamp01(value); } }
}

public class UIPopupList : MonoBehaviour
{
    public static UIPopupList current;

    /// <summary>
    /// Nothing here opens a list on click as NGUI's popup does. The selection changes only when
    /// value is set.
    /// </summary>
    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] string mSelectedItem;

    // Setting it selects the item and fires onChange.
    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            if (current != null) return;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = null; }
        }
    }
}
