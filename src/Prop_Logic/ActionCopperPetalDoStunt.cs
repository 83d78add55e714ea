/*
 * Triggers a barrel roll or warp speed on the copper petal driver according to the chosen stunt;
 * any other enum value does nothing.
 */
using CinemaDirector;
using UnityEngine;

public class ActionCopperPetalDoStunt : ActionCopperPetalBase
{
    public Stunt stunt;
	
	protected override void DoActionImpl (InteractionContext context = null) 
    {
        switch (stunt)
        {
            case Stunt.BarrelRoll: driver.DoBarrelRoll();
                break;

            case Stunt.WarpSpeed: driver.DoWarpSpeed();
                break;
        }
    }

    public enum Stunt
    { 
        BarrelRoll,
        WarpSpeed
    }
}
