/*
 * Sets target inflation, from 0 to 1, for the copper petal's left balloon, right balloon or both,
 * instantly or gradually, and waits on the driver's inflation-finished flag.
 */
using CinemaDirector;
using System;
using UnityEngine;

public class ActionCopperPetalChangeInflation : ActionCopperPetalBase
{
    public ChangeType changeType;
    public TargetBalloon targetBalloon = TargetBalloon.Both;

    [Range(0.0f, 1.0f)]
    public float leftInflation;
	[Range(0.0f, 1.0f)]
	public float rightInflation;

    [Range(0.0f, 1.0f)]
    [Tooltip("0 - Will use current acceleration")]
    public float leftInflationSpeed = 0.0f;
    [Range(0.0f, 1.0f)]
    [Tooltip("0 - Will use current acceleration")]
    public float rightInflationSpeed = 0.0f;
    
    protected override void DoActionImpl (InteractionContext context = null) 
    {
        // Each balloon carries its own speed; a speed of 0 is forwarded as is, which per the
        // tooltips keeps the current acceleration.
        bool instant = changeType == ChangeType.Immediate;

        if (driver == null)
        {
            Debug.Log("Couldn't find copper petal driver");
            return;
        }

        // With Both, two separate calls are made, the left balloon first and then the right.
        if (targetBalloon == TargetBalloon.Both || targetBalloon == TargetBalloon.Left)
        {
            driver.SetLeftBalloonInflation(leftInflation, instant, leftInflationSpeed);
        }

        if (targetBalloon == TargetBalloon.Both || targetBalloon == TargetBalloon.Right)
        {
            driver.SetRightBalloonInflation(rightInflation, instant, rightInflationSpeed);
        }
    }

    /// <summary>
    /// One driver flag covers both balloons; there is no null check, so a driver must have been
    /// found.
    /// </summary>
    public override bool IsFinished 
    { 
        get
        {
            return driver.HasFinishedInflation;
        }
    }

    public enum ChangeType
    { 
        Gradually,
        Immediate
    }

    public enum TargetBalloon
    { 
        Both,
        Left,
        Right
    }
}
