/*
 * Pulses a TweenColor in a loop while glowing is switched on. Each finished tween restarts the
 * tween from the beginning until StartGlow(false) clears the flag.
 */
using UnityEngine;

public class AethermeterSocketGlow : MonoBehaviour
{
    public TweenColor tweenColor;
    bool running = false;

    // Use this for initialization
    void Start()
    {
        tweenColor = GetComponent<TweenColor>();
    }

    /// <summary>
    /// Switching off only clears the flag; a tween already playing finishes, and the finish
    /// callback then stops the loop.
    /// </summary>
    public void StartGlow(bool r)
    {
        running = r;
        StartGlowCircuit();
    }

    private void StartGlowCircuit()
    {
        if (running)
        {
            tweenColor.ResetToBeginning();
            tweenColor.PlayForward();
            // Hooks the finish callback so that each completed pulse can start the next one.
            EventDelegate.Add(tweenColor.onFinished, FinishedGlowCircuit);
        }
    }

    public void FinishedGlowCircuit()
    {
        if (running)
            StartGlowCircuit();
    }
}
