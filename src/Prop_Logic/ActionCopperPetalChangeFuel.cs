/*
 * Switches the copper petal driver to the chosen fuel type, logging and doing nothing when no
 * driver was found.
 */
using CinemaDirector;
using UnityEngine;

public class ActionCopperPetalChangeFuel : ActionCopperPetalBase
{
    public CopperPetalDriver.Fuel newFuel;
	
    protected override void DoActionImpl (InteractionContext context = null) 
    {
        if (driver == null)
        {
            Debug.Log("Couldn't find copper petal driver");
            return;
        }

        driver.SetFuelType(newFuel);
    }
}
