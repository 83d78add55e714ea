// Stand-in for NGUI's layout and scrolling (UIGrid, UITable, UIScrollView, UIDragScrollView, UICenterOnChild, SpringPanel)
// and its drag-and-drop example scripts (DragDropItem, DragDropRoot, DragDropContainer): real positions, nothing drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }
    public enum Sorting { None, Alphabetic, Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = true;
    public bool keepWithinPanel;
    [NonSerialized] bool mReposition;

    public bool repositionNow { get { return mReposition; } set { mReposition = value; } }
    public bool sorted { get { return sorting == Sorting.Alphabetic; } set { sorting = value ? Sorting.Alphabetic : Sorting.None; } }

    public List<Transform> GetChildList() => ChildList(transform, hideInactive, sorting);

    // A grid's or table's children in layout order: the active ones (or all), sorted as asked.
    internal static List<Transform> ChildList(Transform t, bool hideInactive, Sorting sorting)
    {
        var result = new List<Transform>();
        for (int i = 0; i < t.childCount; i++)
        {
            var c = t.GetChild(i);
            if (!hideInactive || c.gameObject.activeSelf) result.Add(c);
        }
        if (sorting == Sorting.Alphabetic) Sort(result, (a, b) => string.CompareOrdinal(a.name, b.name));
        else if (sorting == Sorting.Horizontal) Sort(result, (a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
        else if (sorting == Sorting.Vertical) Sort(result, (a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
        return result;
    }

    public List<Transform> GetChildren() => GetChildList();

    internal static void Sort(List<Transform> list, Comparison<Transform> cmp)
    {
        // stable, as the order of equal children must not change
        var indexed = new List<KeyValuePair<int, Transform>>();
        for (int i = 0; i < list.Count; i++) indexed.Add(new KeyValuePair<int, Transform>(i, list[i]));
        indexed.Sort((a, b) => { int c = cmp(a.Value, b.Value); return c != 0 ? c : a.Key.CompareTo(b.Key); });
        for (int i = 0; i < list.Count; i++) list[i] = indexed[i].Value;
    }

    void Start() { Reposition(); }
    void Update() { if (mReposition) Reposition(); }

    // Places the children on the cells, row by row (or column by column), from the grid's origin.
    public void Reposition()
    {
        // keepWithinPanel is never read here, so the content is not pulled back inside its panel
        // after repositioning, as NGUI's grid does when the flag is set.
        mReposition = false;
        var children = GetChildList();
        int x = 0, y = 0;
        for (int i = 0; i < children.Count; i++)
        {
            var t = children[i];
            float z = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, z)
                : new Vector3(cellWidth * y, -cellHeight * x, z);
            if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
        }
    }
}

public class UITable : MonoBehaviour
{
    public enum Direction { Down, Up }

    public int columns;
    public Direction direction = Direction.Down;
    public UIGrid.Sorting sorting = UIGrid.Sorting.None;
    public bool hideInactive = true;
    public bool keepWithinPanel;
    public Vector2 padding = Vector2.zero;
    [NonSerialized] bool mReposition;

    public bool repositionNow { get { return mReposition; } set { mReposition = value; } }

    public List<Transform> GetChildList() => UIGrid.ChildList(transform, hideInactive, sorting);

    void Start() { Reposition(); }
    void Update() { if (mReposition) Reposition(); }

    // Lays the children out in rows of `columns` cells sized by their widgets' bounds, top-left first.
    public void Reposition()
    {
        // As in the grid, keepWithinPanel is not read here, and nothing is constrained to the
        // panel afterwards.
        mReposition = false;
        var children = GetChildList();
        int cols = columns > 0 ? columns : int.MaxValue;
        int count = children.Count;
        var bounds = new Bounds[count];
        var colWidth = new float[Math.Min(cols, Math.Max(count, 1))];
        var rowHeight = new float[count > 0 ? (count + colWidth.Length - 1) / colWidth.Length : 0];
        for (int i = 0; i < count; i++)
        {
            bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(children[i], children[i]);
            colWidth[i % colWidth.Length] = Mathf.Max(colWidth[i % colWidth.Length], bounds[i].size.x);
            rowHeight[i / colWidth.Length] = Mathf.Max(rowHeight[i / colWidth.Length], bounds[i].size.y);
        }
        float y = 0f;
        for (int row = 0, i = 0; row < rowHeight.Length; row++)
        {
            float x = 0f;
            for (int col = 0; col < colWidth.Length && i < count; col++, i++)
            {
                var b = bounds[i];
                var t = children[i];
                float px = x + padding.x - b.min.x;
                float py = direction == Direction.Down ? -(y + padding.y) - b.max.y : y + padding.y - b.min.y;
                t.localPosition = new Vector3(px, py, t.localPosition.z);
                x += colWidth[col] + padding.x * 2f;
            }
            y += rowHeight[row] + padding.y * 2f;
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }

    public Movement movement = Movement.Horizontal;
    public float momentumAmount = 35f;
    public UIProgressBar verticalScrollBar;
    [NonSerialized] public Vector3 currentMomentum = Vector3.zero;
    [NonSerialized] bool mPressed;
    [NonSerialized] bool mInit;
    [NonSerialized] Vector3 mStartPos;
    [NonSerialized] Vector2 mStartOffset;

    public UIPanel panel => GetComponent<UIPanel>();

    // The bounds of the content, in the scroll view's space.
    public Bounds bounds => NGUIMath.CalculateRelativeWidgetBounds(transform, transform);

    void Awake() { Init(); }

    void Init()
    {
        if (mInit) return;
        mInit = true;
        mStartPos = transform.localPosition;
        var p = panel;
        mStartOffset = p != null ? p.clipOffset : Vector2.zero;
    }

    // Moves the content by the offset (the clip region keeps its place on screen).
    public void MoveRelative(Vector3 relative)
    {
        Init();
        transform.localPosition += relative;
        var p = panel;
        if (p != null) p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
    }

    // Back to the starting scroll position, momentum and springs stopped.
    public void ResetPosition()
    {
        Init();
        DisableSpring();
        currentMomentum = Vector3.zero;
        // The content returns to the position captured on the first Init, not to NGUI's alignment,
        // which is computed from the content bounds and content pivot.
        MoveRelative(mStartPos - transform.localPosition);
        var p = panel;
        if (p != null) p.clipOffset = mStartOffset;
        UpdateScrollbars(false);
    }

    public void UpdatePosition() { UpdateScrollbars(false); }

    /// <summary>
    /// The body is empty here, so attached scroll bars keep their value and size. NGUI sets both
    /// from the content bounds and the panel's clip region.
    /// </summary>
    public void UpdateScrollbars(bool recalculateBounds) { }

    public void DisableSpring()
    {
        var sp = GetComponent<SpringPanel>();
        if (sp != null) sp.enabled = false;
    }

    public void Press(bool pressed)
    {
        mPressed = pressed;
        if (pressed) { currentMomentum = Vector3.zero; DisableSpring(); }
    }

    public void Drag(Vector2 delta)
    {
        if (!enabled) return;
        Vector3 offset = movement == Movement.Horizontal ? new Vector3(delta.x, 0f, 0f)
            : movement == Movement.Vertical ? new Vector3(0f, delta.y, 0f) : new Vector3(delta.x, delta.y, 0f);
        // There is no restriction to the content bounds here. Content can be dragged, and can
        // glide, past its edges with no spring back, unlike NGUI's default drag effect (momentum
        // and spring).
        MoveRelative(offset);
        currentMomentum = Vector3.Lerp(currentMomentum, offset * (momentumAmount * 0.01f), 0.67f);
    }

    // Released content keeps gliding with its momentum, which dies away.
    void LateUpdate()
    {
        if (mPressed || currentMomentum.sqrMagnitude < 1e-8f) { if (!mPressed) currentMomentum = Vector3.zero; return; }
        float dt = RealTime.deltaTime, decay = Mathf.Exp(-9f * dt);
        MoveRelative(currentMomentum * (60f * (1f - decay) / 9f));
        currentMomentum *= decay;
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    void Start() { if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject); }

    void OnPress(bool pressed)
    {
        if (scrollView != null && enabled && NGUITools.GetActive(gameObject)) scrollView.Press(pressed);
    }

    void OnDrag(Vector2 delta)
    {
        if (scrollView != null && NGUITools.GetActive(this)) scrollView.Drag(delta);
    }
}

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    // Springs the panel's content toward the local position.
    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        var sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        var t = transform;
        var before = t.localPosition;
        var after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * RealTime.deltaTime));
        bool done = (after - target).sqrMagnitude < 0.0001f;
        if (done) after = target;
        var sv = GetComponent<UIScrollView>();
        if (sv != null) sv.MoveRelative(after - before);
        else
        {
            t.localPosition = after;
            var p = GetComponent<UIPanel>();
            if (p != null) p.clipOffset = new Vector2(p.clipOffset.x - (after.x - before.x), p.clipOffset.y - (after.y - before.y));
        }
        if (!done) return;
        enabled = false;
        if (onFinished != null) onFinished();
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;
    [NonSerialized] GameObject mCenteredObject;

    public GameObject centeredObject => mCenteredObject;

    void Start() { Recenter(); }

    // Centers the active child nearest the middle of the panel.
    public void Recenter()
    {
        var sv = NGUITools.FindInParents<UIScrollView>(gameObject);
        if (sv == null || sv.panel == null) return;
        Transform best = null;
        float bestDist = float.MaxValue;
        var center = PanelCenter(sv.panel);
        for (int i = 0; i < transform.childCount; i++)
        {
            var c = transform.GetChild(i);
            if (!c.gameObject.activeInHierarchy) continue;
            float d = (sv.transform.InverseTransformPoint(c.position) - center).sqrMagnitude;
            if (d < bestDist) { bestDist = d; best = c; }
        }
        if (best != null) CenterOn(best);
    }

    // Springs the scroll view so the target sits in the middle of its panel.
    public void CenterOn(Transform target)
    {
        var sv = NGUITools.FindInParents<UIScrollView>(gameObject);
        if (sv == null || target == null) return;
        var offset = sv.transform.InverseTransformPoint(target.position) - (sv.panel != null ? PanelCenter(sv.panel) : Vector3.zero);
        if (sv.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
        if (sv.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
        offset.z = 0f;
        mCenteredObject = target.gameObject;
        sv.currentMomentum = Vector3.zero;
        SpringPanel.Begin(sv.gameObject, sv.transform.localPosition - offset, springStrength).onFinished = onFinished;
    }

    static Vector3 PanelCenter(UIPanel p)
    {
        var r = p.finalClipRegion;
        return new Vector3(r.x, r.y, 0f);
    }
}

public class DragDropRoot : MonoBehaviour
{
    public static Transform root;
    void OnEnable() { root = transform; }
    void OnDisable() { if (root == transform) root = null; }
}

public class DragDropContainer : MonoBehaviour
{
    public Transform reparentTarget;
}

// The drag-and-drop item script: a drag lifts it under DragDropRoot, a release drops it into the container under the pointer.
public class DragDropItem : MonoBehaviour
{
    public enum Restriction { None, Horizontal, Vertical }

    public Restriction restriction = Restriction.None;

    [NonSerialized] protected Transform mTrans;
    [NonSerialized] protected Transform mParent;
    [NonSerialized] protected Collider mCollider;
    [NonSerialized] protected UIRoot mRoot;
    [NonSerialized] protected UIGrid mGrid;
    [NonSerialized] protected UITable mTable;
    [NonSerialized] protected UIDragScrollView mDragScrollView;
    [NonSerialized] protected int mTouchID = int.MinValue;
    [NonSerialized] protected bool mDragging;

    protected virtual void Start()
    {
        mTrans = transform;
        mCollider = GetComponent<Collider>();
        mDragScrollView = GetComponent<UIDragScrollView>();
    }

    void OnDragStart()
    {
        if (!enabled || mTouchID != int.MinValue) return;
        if (restriction != Restriction.None && UICamera.currentTouch != null)
        {
            var d = UICamera.currentTouch.totalDelta;
            if (restriction == Restriction.Horizontal && Mathf.Abs(d.x) < Mathf.Abs(d.y)) return;
            if (restriction == Restriction.Vertical && Mathf.Abs(d.y) < Mathf.Abs(d.x)) return;
        }
        mDragging = true;
        OnDragDropStart();
    }

    void OnDrag(Vector2 delta)
    {
        // The screen delta is applied unscaled here. NGUI's item first multiplies it by its
        // UIRoot's pixelSizeAdjustment, so moved positions differ when the root is scaled.
        if (mDragging && enabled && mTouchID == UICamera.currentTouchID) OnDragDropMove(delta);
    }

    void OnDragEnd()
    {
        if (!mDragging || !enabled || mTouchID != UICamera.currentTouchID) return;
        mDragging = false;
        OnDragDropRelease(UICamera.hoveredObject);
    }

    protected virtual void OnDragDropStart()
    {
        if (mDragScrollView != null) mDragScrollView.enabled = false;
        if (mCollider != null) mCollider.enabled = false;
        mTouchID = UICamera.currentTouchID;
        mParent = mTrans.parent;
        mRoot = NGUITools.FindInParents<UIRoot>(mParent);
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);
        if (DragDropRoot.root != null) mTrans.parent = DragDropRoot.root;
        NGUITools.MarkParentAsChanged(gameObject);
        if (mTable != null) mTable.repositionNow = true;
        if (mGrid != null) mGrid.repositionNow = true;
    }

    protected virtual void OnDragDropMove(Vector3 delta) { mTrans.localPosition += delta; }

    protected virtual void OnDragDropRelease(GameObject surface)
    {
        mTouchID = int.MinValue;
        if (mCollider != null) mCollider.enabled = true;
        var container = surface != null ? NGUITools.FindInParents<DragDropContainer>(surface) : null;
        mTrans.parent = container != null ? (container.reparentTarget != null ? container.reparentTarget : container.transform) : mParent;
        var pos = mTrans.localPosition;
        pos.z = 0f;
        mTrans.localPosition = pos;
        mParent = mTrans.parent;
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);
        if (mDragScrollView != null) mDragScrollView.enabled = true;
        NGUITools.MarkParentAsChanged(gameObject);
        if (mTable != null) mTable.repositionNow = true;
        if (mGrid != null) mGrid.repositionNow = true;
    }
}
