/*
 * Sets the copper petal propeller speed through the driver, instantly or gradually with an
 * acceleration from 0 to 1, and finishes when the driver reports its propeller acceleration done.
 */
using CinemaDirector;
using System;
using UnityEngine;

public class ActionCopperPetalChangeSpeed : ActionCopperPetalBase
{
    public ChangeType changeType;
	public float speed;

    [Range(0.0f, 1.0f)]
    [Tooltip("0 - Will use current acceleration")]
    public float acceleration = 0.0f;
    
    protected override void DoActionImpl (InteractionContext context = null) 
    {
        if (driver == null)
        {
            Debug.Log("Couldn't find copper petal driver");
            return;
        }

        bool instant = changeType == ChangeType.Immediate;

        driver.SetPropellerSpeedPer(speed, instant, acceleration);
    }

    /// <summary>
    /// Assumes driver was found, since it is read without a check.
    /// </summary>
    public override bool IsFinished 
    { 
        get
        {
            return driver.HasFinishedPropAcc;
        }
    }

    public enum ChangeType
    { 
        Gradually,
        Immediate
    }
}
