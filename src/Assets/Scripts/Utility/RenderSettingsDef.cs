/*
 * Stores a copy of the global fog and skybox render settings, plus camera clear settings. The
 * context menu copies the current scene values into the fields or writes the fields back to the
 * scene.
 */
using UnityEngine;

public class RenderSettingsDef : MonoBehaviour
{
    [ContextMenu("Construct From Scene")]
    public void ConstructFromScene()
    {
        // RenderSettings
        fog = RenderSettings.fog;
        fogColor = RenderSettings.fogColor;
        fogDensity = RenderSettings.fogDensity;
        skybox = RenderSettings.skybox;

        fogEndDistance = RenderSettings.fogEndDistance;
        fogMode = RenderSettings.fogMode;
        fogStartDistance = RenderSettings.fogStartDistance;
    }

    [ContextMenu("Apply to Scene")]
    public void ApplyRenderSettings()
    {
        RenderSettings.fog = fog;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogDensity = fogDensity;
        RenderSettings.skybox = skybox;

        RenderSettings.fogEndDistance = fogEndDistance;
        RenderSettings.fogMode = fogMode;
        RenderSettings.fogStartDistance = fogStartDistance;
    }

    /// <summary>
    /// Kept apart from ApplyRenderSettings because it targets one given camera rather than global
    /// state.
    /// </summary>
    public void ApplyCameraSettings(Camera camera)
    {
        camera.clearFlags = cameraClearFlags;
        camera.backgroundColor = backgroundColor;
    }

    public CameraClearFlags cameraClearFlags = CameraClearFlags.Skybox;
    public Color backgroundColor = Color.black;

    // RenderSettings
    public bool fog;
    public Color fogColor;
    public float fogDensity;
    public Material skybox;

    public float fogEndDistance;
    public FogMode fogMode;
    public float fogStartDistance;
}
