/*
 * Keeps an NGUI widget over a 3D target. Each frame it projects the target plus WorldOffset
 * through a scene camera, converts the result to a viewport point and places the widget at that
 * point in UI-camera space. With an orthographic UI camera it then shifts the widget by its bounds
 * size and PixelOffset. The scene camera is cached and chosen again when it is disabled or
 * inactive. The screen-position helpers read that cache and serve UIPhrase's tail.
 */
using UnityEngine;

public class DrawWorldToGUI : MonoBehaviour
{
    public Vector3 PixelOffset;
    public Vector3 WorldOffset;
    public Transform WorldTarget;
    public bool allowOffScreen = true;

    private Camera mainCam;

    void Update()
    {
        SetNGUITransfromFromWorldPoint();
    }

    public void SetNGUITransfromFromWorldPoint()
    {
        if (!WorldTarget)
            return;
        Camera uiCam = UICamera.mainCamera;
        // Support using the game view camera as opposed to taking a new camera parameter.
        if (mainCam == null || mainCam.enabled == false || mainCam.gameObject.activeSelf == false)
        {
            mainCam = Camera.main;
            if (mainCam == null)
            {
                Debug.LogWarning("Main cam is disabled. Set NGUITransform exiting early.");
                return;
            }
            // NGUI is 3D and evaluates camera depth when selecting controls. So we must get ui and non-ui cameras.

            Camera[] sceneCameras = Camera.allCameras;

            for (int a = 0; a < sceneCameras.Length; a++)
            {
                Camera sceneCamera = sceneCameras[a];

                if (sceneCamera != uiCam)
                {

                    if (sceneCamera.gameObject.activeSelf && sceneCamera.gameObject.layer != LayerMask.NameToLayer("GUI 2D"))
                    {
                        if (sceneCamera.depth > mainCam.depth)
                        {
                            mainCam = sceneCamera;
                        }
                    }
                }
            }
        }

        Vector3 finalOffset = PixelOffset;
        Vector3 applyTranslate = WorldTarget.position + WorldOffset;
        Vector3 screenPoint = mainCam.WorldToScreenPoint(applyTranslate); //Build a viewport point
        // Screen pixels become viewport fractions. On a 1920-wide screen, x = 2400 gives 1.25 when
        // off-screen placement is allowed, or 1 when it is clamped to the edge.
        if (allowOffScreen)
        {
            screenPoint.x = screenPoint.x/Screen.width;
            screenPoint.y = screenPoint.y/Screen.height;
        }
        else
        {
            screenPoint.x = Mathf.Clamp01(screenPoint.x/Screen.width);
            screenPoint.y = Mathf.Clamp01(screenPoint.y/Screen.height);
        }
        Vector3 finalTranslate = uiCam.ViewportToWorldPoint(screenPoint); //Convert viewport point to world point
        transform.position = (finalTranslate); //Update position
        // Adds the widget's absolute bounds size and then PixelOffset to its local position, and
        // sets z to 0.
        if (uiCam.orthographic)
        {
            Bounds widgetBounds = NGUIMath.CalculateAbsoluteWidgetBounds(transform);
            Vector3 adjust = new Vector3(widgetBounds.size.x, widgetBounds.size.y, 1);

            transform.localPosition = transform.localPosition + adjust;

            Vector3 offsetPosition = transform.localPosition + finalOffset;
            transform.localPosition = new Vector3(offsetPosition.x, offsetPosition.y, 0);
        }
    }

    /// <summary>
    /// Returns false, with pos set to zero, until a scene camera has been cached or when there is
    /// no target.
    /// </summary>
    public bool GetWorldTargetScreenPos(out Vector3 pos)
    {
        pos = Vector3.zero;
        if (mainCam != null && WorldTarget)
        {
            pos = mainCam.WorldToScreenPoint(WorldTarget.position);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Gives Vector3.zero when no camera is cached or the target is missing.
    /// </summary>
    public Vector3 GetScreenPosOfTarget(Transform target, Vector3 offset)
    {
        if (mainCam != null && target)
        {
            return mainCam.WorldToScreenPoint(target.position + offset);
        }
        return Vector3.zero;
    }
}
