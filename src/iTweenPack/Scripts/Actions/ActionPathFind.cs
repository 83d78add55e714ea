/*
 * Walks the local player to Target's position, facing along Target's forward axis, and finishes
 * when path-finding ends. With lockPlayer set, the player is stopped and locked before the move
 * and unlocked in PostAction.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("LocalPlayer", "PathFind", CutsceneItemGenre.GlobalItem)]
    public class ActionPathFind : Action
    {
    	public GameObject Target;
        public bool lockPlayer = false;

        LocalPlayer player { get { return ExplorableRoomLogic.instance.localPlayer; } }
        Transform trans { get { return Target.transform; } }

        /// <summary>
        /// Empty override, so no work happens before the delay.
        /// </summary>
        protected override void PreAction()
    	{
    	}
    	
    	protected override void DoActionImpl(InteractionContext context)
        {
            if (lockPlayer)
            {
                ExplorableRoomLogic.instance.StopPlayer();
                ExplorableRoomLogic.instance.SetPlayerLock(true);
            }
            player.PathFind(trans.position, Quaternion.LookRotation(trans.forward).eulerAngles, true, null);
        }
    	
    	protected override void PostAction()
    	{
            // PostAction runs even after a throwing DoActionImpl, so the lock set here is still
            // released.
            if (lockPlayer)
            {
                ExplorableRoomLogic.instance.SetPlayerLock(false);
            }
    	}
    	
    	public override bool IsFinished
        {
            get
            {
                return !player.IsPathFinding;
            }
    	}
    }
}
