/*
 * Crane-claw actions share a driver; the horizontal move sends a target and speed to the driver,
 * then reports finished only once both X and Z are reached.
 */
using CinemaDirector;
using System;
using UnityEngine;

public abstract class ActionCraneClawBase : InteractionSystem.Actions.Action
{
    public CraneClawDriver driver;
}

public class ActionCraneClawMoveHorizontal : ActionCraneClawBase
{
    /// <summary>
    /// The x component is the X target and y is the Z target.
    /// </summary>
    public Vector2 position;

    [Tooltip("0 will use previous assigned speed")]
    public float speed = 0.0f;

    protected override void DoActionImpl(InteractionContext context = null)
    {
        driver.SetTargetHorPosition(position,speed);
    }
    
    public override bool IsFinished 
    { 
        get 
        {
            return driver.IsAtPositionX(position.x) && driver.IsAtPositionZ(position.y);
        }
    }
}
