/*
 * Mirrors the room's fog level on a thermometer: Start applies the current level and subscribes to
 * changes, each setting the animator's Level float and the gradient colour of the fluid.
 */
using UnityEngine;

public class ThermometerController : MonoBehaviour
{
    public Gradient gradient;
    public Animator animator;
    public Renderer fluidRenderer;

    void Start()
    {
        FogUpdate(ExplorableRoomLogic.instance.fogController.fogLevel);
        ExplorableRoomLogic.instance.fogController.onFoglevelChange += FogUpdate;
    }

    void FogUpdate(float level)
    {
        animator.SetFloat("Level", level);
        fluidRenderer.material.SetColor("_MainColor", gradient.Evaluate(level));
    }

    void Update()
    {
        
    }
}
