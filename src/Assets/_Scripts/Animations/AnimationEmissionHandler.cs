/*
 * Lets animation events set the renderer material's "Emission" float and logs each value; the
 * event overload reads floatParameter.
 */
using UnityEngine;

public class AnimationEmissionHandler : MonoBehaviour
{
    public Renderer renderer;

    private void SetEmissionValue(float val)
    {
        Debug.Log("Emission set to " + val);
        this.renderer.material.SetFloat("Emission", val);
    }

    private void SetEmissionValue(AnimationEvent evt)
    {
        this.SetEmissionValue(evt.floatParameter);
    }
}
