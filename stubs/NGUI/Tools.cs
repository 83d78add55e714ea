// Stand-in for NGUI's helpers (NGUITools, NGUIMath, NGUIText, RealTime): hierarchy helpers and widget bounds math.
using UnityEngine;

public static class NGUITools
{
    // Instantiates the prefab under the parent, reset to the parent's origin and layer.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = Object.Instantiate(prefab);
        go.name = prefab.name;
        if (parent != null)
        {
            var t = go.transform;
            t.SetParent(parent.transform, false);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    public static bool GetActive(GameObject go) => go != null && go.activeInHierarchy;
    public static bool GetActive(Behaviour mb) => mb != null && mb.enabled && mb.gameObject.activeInHierarchy;

    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        var go = obj as GameObject;
        if (go != null) go.transform.SetParent(null);
        Object.Destroy(obj);
    }

    public static void DestroyImmediate(Object obj)
    {
        if (obj != null) Object.DestroyImmediate(obj);
    }

    public static T FindInParents<T>(GameObject go) where T : Component => go == null ? null : FindInParents<T>(go.transform);

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (; trans != null; trans = trans.parent)
        {
            var comp = trans.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    // The camera that draws the layer: a UICamera's first, then the main camera, then any camera.
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (var uic in UICamera.list)
        {
            var cam = uic.GetComponent<Camera>();
            if (cam != null && (cam.cullingMask & mask) != 0) return cam;
        }
        var main = Camera.main;
        if (main != null && (main.cullingMask & mask) != 0) return main;
        foreach (var cam in Object.FindObjectsOfType<Camera>())
            if ((cam.cullingMask & mask) != 0) return cam;
        return UICamera.mainCamera != null ? UICamera.mainCamera : main;
    }

    /// <summary>
    /// Both bodies are empty in this stub, so neither call has any effect. NGUI's
    /// MarkParentAsChanged tells every UIRect under the object that its parent changed, and NGUI's
    /// SetDirty marks the object dirty in the Unity editor.
    /// </summary>
    public static void MarkParentAsChanged(GameObject go) { }
    public static void SetDirty(Object obj) { }
}

public static class NGUIMath
{
    // Fraction of the size that lies left of / below the pivot.
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        var v = new Vector2(0.5f, 0.5f);
        if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.BottomLeft) v.x = 0f;
        else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
        if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
        else if (pv == UIWidget.Pivot.BottomLeft || pv == UIWidget.Pivot.Bottom || pv == UIWidget.Pivot.BottomRight) v.y = 0f;
        return v;
    }

    // World-space bounds of the active widgets under (and on) the transform.
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans) => CalculateBounds(trans, null);

    // Bounds of the widgets under (and on) content, in relativeTo's local space.
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content) => CalculateBounds(content, relativeTo);

    static Bounds CalculateBounds(Transform content, Transform relativeTo)
    {
        if (content == null) return new Bounds(Vector3.zero, Vector3.zero);
        bool any = false;
        var b = new Bounds(Vector3.zero, Vector3.zero);
        foreach (var w in content.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            var r = w.localRect;
            var wt = w.transform;
            for (int i = 0; i < 4; i++)
            {
                var corner = new Vector3(i < 2 ? r.x : r.x + r.width, (i & 1) == 0 ? r.y : r.y + r.height, 0f);
                var p = wt.TransformPoint(corner);
                if (relativeTo != null) p = relativeTo.InverseTransformPoint(p);
                if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
                else b.Encapsulate(p);
            }
        }
        if (!any) b = new Bounds(relativeTo != null ? relativeTo.InverseTransformPoint(content.position) : content.position, Vector3.zero);
        return b;
    }
}

public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }

    // "RRGGBB" as NGUI's [RRGGBB] colour tags use.
    public static string EncodeColor(Color c)
    {
        int r = Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f), g = Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f), b = Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f);
        return ((r << 16) | (g << 8) | b).ToString("X6");
    }
}

public static class RealTime
{
    public static float time => Time.realtimeSinceStartup;
    public static float deltaTime => Time.unscaledDeltaTime;
}
