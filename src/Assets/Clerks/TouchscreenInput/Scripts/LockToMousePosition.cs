/*
 * Keeps an object under the mouse pointer by mapping the pointer, plus an offset, to a clamped
 * viewport point and placing it through a UI camera every frame. With an orthographic camera, it
 * then shifts the object by its widget bounds, with z pushed forward when forceForward is set.
 */
using UnityEngine;

public class LockToMousePosition : MonoBehaviour
{
    public Camera uiCamera;
    public Vector3 Offset = new Vector3(0f, 0f, 0f);
    public bool forceForward;
    private Vector3 size;

    void Start()
    {
        // Without an assigned camera, the first camera among the parents is used; if none is
        // found, Align does nothing.
        if (this.uiCamera == null)
        {
            this.uiCamera = NGUITools.FindInParents<Camera>(base.transform);
        }
        if (this.GetComponent<Renderer>() != null)
        {
            this.GetComponent<Renderer>().sortingLayerName = "Foreground";
        }
    }

    void Update()
    {
        Align();
    }

    public void Align()
    {
        if (this.uiCamera == null)
        {
            return;
        }
		var adjustedPosition = Input.mousePosition + Offset;
        // Normalises to the 0..1 viewport and clamps, so a pointer off-screen pins the object to
        // the edge. For example, (960, 540) on a 1920x1080 screen gives (0.5, 0.5).
        adjustedPosition.x = Mathf.Clamp01(adjustedPosition.x / (float)Screen.width);
        adjustedPosition.y = Mathf.Clamp01(adjustedPosition.y / (float)Screen.height);
        adjustedPosition.z = 0f;
        base.transform.position = this.uiCamera.ViewportToWorldPoint(adjustedPosition);
        if (this.uiCamera.orthographic)
        {
            Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(base.transform);
            if (!forceForward)
            {
                size = new Vector3(bounds.size.x, bounds.size.y, 1f);
            }
            else
            {
                size = new Vector3(bounds.size.x, bounds.size.y, -500f);
            }
            // Applied after the world position is set each call, so the shift replaces rather than
            // stacks across frames.
            base.transform.localPosition = base.transform.localPosition + size;
        }
    }
}
