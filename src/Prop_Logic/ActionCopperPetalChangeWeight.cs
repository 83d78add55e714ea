/*
 * Adds extra weight to the copper petal through the driver, instantly or gradually at
 * weightLossSpeed, and finishes once the driver reports the weight drop done.
 */
using CinemaDirector;
using System;
using UnityEngine;

public class ActionCopperPetalChangeWeight : ActionCopperPetalBase
{
    public ChangeType changeType;
	public float additionalWeight;

    /// <summary>
    /// Ranges from 0 to 100; 0 is forwarded as is, which per the tooltip keeps the driver's current
    /// speed.
    /// </summary>
    [Tooltip("0 - Will use current speed")]
    [Range(0.0f, 100.0f)]
    public float weightLossSpeed = 0.0f;
    
    protected override void DoActionImpl (InteractionContext context = null) 
    {
        bool instant = changeType == ChangeType.Immediate;

        if (driver == null)
        {
            Debug.Log("Couldn't find copper petal driver");
            return;
        }

        driver.SetAdditionalWeight(additionalWeight, instant, weightLossSpeed);
    }

    public override bool IsFinished 
    { 
        get
        {
            return driver.HasFinishedWeightDrop;
        }
    }

    public enum ChangeType
    { 
        Gradually,
        Immediate
    }
}
