/*
 * Puts the local player onto or off the resolved mine cart. Riding locks the player, stops
 * movement, parents it to the ride point or the follower and sets Sitting. Leaving unlocks,
 * unparents and clears Sitting.
 */
using UnityEngine;
using CinemaDirector;
using AW_SplineTools;

namespace InteractionSystem.Actions
{
    [CutsceneItem("MineCarts", "Ride", CutsceneItemGenre.GlobalItem)]
    public class ActionMineCartRide : ActionMineCartBase
    {
        public bool ride = true;

        protected override void DoActionImpl(InteractionContext context)
        {
            LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;
            if (ride)
            {
                // Riding needs a path follower but leaving does not, so unlocking works even when
                // none was found.
                if (pathFollower)
                {
                    // lock
                    player.Lock();
                    player.StopAvatar();
                    player.DisableLocomotion();
                    
                    player.transform.parent = (pathFollower.ridePoint != null) ? pathFollower.ridePoint : pathFollower.transform;
                    player.transform.Reset();
                    player.avatar.SetAnimatorBool("Sitting", true);
                }
            }
            else
            {
                // unlock
                player.Unlock();

                player.transform.parent = null;
                
                player.avatar.SetAnimatorBool("Sitting", false);
            }
        }
    }
}
