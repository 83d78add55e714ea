/*
 * Counts the number on Target's UILabel upward from StartNumber to EndNumber at TicksPerSec per
 * second. DoActionImpl seeds the label and sets begin, Update then advances the count each frame
 * and stops at EndNumber, and TimeToComplete reports the expected duration.
 */
using CinemaDirector;
using InteractionSystem.Actions;
using UnityEngine;

[CutsceneItem("UI", "TweenLabel", CutsceneItemGenre.ActionItem)]
public class ActionTweenLabel : Action
{
    public GameObject Target;
    public float TicksPerSec = 30f;
    public float StartNumber = 0;
    public float EndNumber = 25;
    public int DecimalPlace = 1;
    
    private float currentNumber = 0f;
    private bool begin = false;

    private UILabel label
    {
        get
        {
            return Target.GetComponent<UILabel>();
        }
    }

    public void SetCount(int count, int startCount = 0)
    {
        StartNumber = startCount;
        EndNumber = count;
        // The rate equals the end count. For example, SetCount(25, 5) gives a duration of (25 - 5)
        // / 25 = 0.8 seconds.
        TicksPerSec = EndNumber;
    }

    protected override float TimeToComplete
    {
        get
        {
            // A rate of zero or below reports zero duration.
            return TicksPerSec > 0 ? 
                (EndNumber - StartNumber) / TicksPerSec : 
                0;
        }
    }

    protected override void DoActionImpl(InteractionContext context)
    {
        if (!label)
        {
            return;
        }

        label.text = StartNumber.ToString();
        currentNumber = StartNumber;
        begin = true;
    }

    void Update()
    {
        if (!begin)
        {
            return;
        }

        // At 30 per second, a frame of 1/30 second adds 1. The label shows the value truncated to
        // an integer, so 12.9 displays as 12.
        currentNumber += TicksPerSec * Time.deltaTime;

        if (currentNumber >= EndNumber)
        {
            // Clamps the last step so the label ends exactly on EndNumber.
            currentNumber = EndNumber;
            begin = false;
        }

        label.text = ((int)currentNumber).ToString();
    }
}
