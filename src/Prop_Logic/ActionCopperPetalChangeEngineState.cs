/*
 * Sets the copper petal engine condition from 0 (stable) to 1 (overheated) through the driver,
 * logging and returning if no driver was found.
 */
using CinemaDirector;
using UnityEngine;

public class ActionCopperPetalChangeEngineState : ActionCopperPetalBase
{
    [Tooltip("0 - stable   1 - overheated")]
    public float condition;
	
    protected override void DoActionImpl (InteractionContext context = null) 
    {
        if (driver == null)
        {
            Debug.Log("Couldn't find copper petal driver");
            return;
        }

        driver.SetEngineCondition(condition);
    }
}
