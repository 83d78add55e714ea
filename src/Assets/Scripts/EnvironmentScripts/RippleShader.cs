/*
 * Pushes the inspector level and shake values into the target renderer's material every frame.
 */
using UnityEngine;

public class RippleShader : MonoBehaviour
{
    public Renderer target;
    [Range(0, 1)] public float level = 0.5f;
    [Range(0, 1)] public float shakeAmount;

    private void Update()
    {
        target.material.SetFloat("_Level", level);
        target.material.SetFloat("_Shake", shakeAmount);
    }
}
