/*
 * Shows or hides the copper petal finish line: true turns it on and false turns it off, with a log
 * and return if there is no driver.
 */
using CinemaDirector;
using UnityEngine;

public class ActionCopperPetalToggleFinishLine : ActionCopperPetalBase
{
	public bool setValue;
	
    protected override void DoActionImpl (InteractionContext context = null) 
    {
        if (driver == null)
        {
            Debug.Log("Couldn't find copper petal driver");
            return;
        }

        if (!setValue)
            driver.TurnOffFinishLine();
        else
            driver.TurnOnFInishLine();
    }
}
