/*
 * Tells the copper petal driver to switch to the ground plane with index newGround, or logs when
 * none was found.
 */
using CinemaDirector;
using UnityEngine;

public class ActionCopperPetalChangeGround : ActionCopperPetalBase
{
    public int newGround;
	
    protected override void DoActionImpl (InteractionContext context = null) 
    {
        if (driver == null)
        {
            Debug.Log("Couldn't find copper petal driver");
            return;
        }

        driver.SwitchGroundPlane(newGround);
    }
}
