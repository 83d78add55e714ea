/*
 * Pulses a _Bright float on each listed renderer's shared material, using two clipped sine waves.
 */
using UnityEngine;

public class PressureMonitorSwitchFlicker : MonoBehaviour
{
    public Renderer[] flickerRenderer;

    // Update is called once per frame
    void Update()
    {
        // Each sine is clamped to 0..0.5 and halved, so noise stays within 0..0.5 and the value
        // set is 0..2.5.
        float noise = Mathf.Clamp(Mathf.Sin(Time.time * 14), 0, 0.5f) * 0.5f + Mathf.Clamp(Mathf.Sin(Time.time * 6.28f), 0, 0.5f) * 0.5f;
        for (int i = 0; i < flickerRenderer.Length; i++)
        {
            if (flickerRenderer[i] != null && flickerRenderer[i].sharedMaterial != null)
            {
                flickerRenderer[i].sharedMaterial.SetFloat("_Bright", noise * 5);
            }
        }
    }
}
