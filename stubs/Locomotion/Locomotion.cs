// Stand-in for the Mecanim sample's Locomotion helper: passes speed and direction to the animator's
// "Speed" and "Direction" parameters.
using UnityEngine;

public class Locomotion
{
    private readonly Animator animator;

    public Locomotion(Animator animator) { this.animator = animator; }

    public void Do(float speed, float direction)
    {
        if (!animator) return;
        animator.SetFloat("Speed", speed);
        animator.SetFloat("Direction", direction);
    }
}
