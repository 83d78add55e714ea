/*
 * Steers the copper petal propeller by passing xDir, yDir or both to the driver, instantly or
 * gradually, and reports finished once the driver says its direction change is done.
 */
using CinemaDirector;
using System;
using UnityEngine;

public class ActionCopperPetalChangeDir : ActionCopperPetalBase
{
    public ChangeType changeType;
    public TargetDir targetDir = TargetDir.Both;
        
    [Range(-1.0f, 1.0f)]
    public float xDir;
    [Range(-1.0f, 1.0f)]
    public float yDir;

    [Range(0.0f, 10.0f)]
    [Tooltip("0 - Will use current acceleration")]
    public float xDirSpeed = 0.0f;
    [Range(0.0f, 10.0f)]
    [Tooltip("0 - Will use current acceleration")]
    public float yDirSpeed = 0.0f;
	
    protected override void DoActionImpl (InteractionContext context = null) 
    {
        // Immediate gives instant true; a speed of 0 is passed through unchanged, which per the
        // tooltips keeps the driver's current acceleration.
        bool instant = changeType == ChangeType.Immediate;
        
        if (driver == null)
        {
            Debug.Log("Couldn't find copper petal driver");
            return;
        }

        if (targetDir == TargetDir.Both || targetDir == TargetDir.x)
        {
            driver.SetPropellorDirX(xDir, instant, xDirSpeed);
        }

        if (targetDir == TargetDir.Both || targetDir == TargetDir.y)
        {
            driver.SetPropellorDirY(yDir, instant, yDirSpeed);
        }
    }

    /// <summary>
    /// Reads driver with no null check, so it relies on PreAction having found one.
    /// </summary>
    public override bool IsFinished 
    { 
        get
        {
            return driver.HasFinishedDirection;
        }
    }

    public enum ChangeType
    {
        Gradually,
        Immediate
    }

    public enum TargetDir
    {
        Both,
        x,
        y
    }
}
