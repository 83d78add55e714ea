/*
 * Sets a uniform local scale from the screen aspect ratio, interpolating between a 4:3 value and a
 * 16:9 value; it recomputes in Awake and on any width change, edit mode included.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScaleBasedOnAspectRatio : MonoBehaviour
{
    [SerializeField]
    private float scaleAtFourThree = 0.75f;

    [SerializeField]
    private float scaleAtSixteenNine = 1.0f;

    private const float SixteenNine = 1.7777778f;

    private const float FourThree = 1.3333334f;

    private int width;

    private static int ScreenWidth
    {
        get { return Screen.width; }
    }

    private static float ScreenAspectRatio
    {
        get
        {
            return (float)Screen.width / Screen.height;
        }
    }

    private void Awake()
    {
        UpdateScale();
    }

    private void Update()
    {
        if (width != ScreenWidth)
        {
            UpdateScale();
        }
    }

    private void UpdateScale()
    {
        width = ScreenWidth;
        // Clamped to 0..1: a 16:10 screen gives (1.6-1.333)/(1.778-1.333) = 0.6, which lerps to
        // 0.9 with the defaults; screens wider than 16:9 stay at the 16:9 scale.
        float scale = Mathf.Clamp01((ScreenAspectRatio - FourThree) / (SixteenNine - FourThree));
        gameObject.transform.localScale = Vector3.one * Mathf.Lerp(scaleAtFourThree, scaleAtSixteenNine, scale);
    }
}
