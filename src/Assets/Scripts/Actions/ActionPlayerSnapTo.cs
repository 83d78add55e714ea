/*
 * Stops the local player's avatar and snaps it to the target transform, locking player control
 * first when lockPlayer is set.
 */
using CinemaDirector;
using UnityEngine;

namespace InteractionSystem.Actions
{
[CutsceneItemAttribute( "LocalPlayer", "SnapTo", new CutsceneItemGenre[] { CutsceneItemGenre.GenericAction } )]
public class ActionPlayerSnapTo : InteractionSystem.Actions.Action
{
	public Transform target;
	public bool lockPlayer = false;
	
	private LocalPlayer player { get { return ExplorableRoomLogic.instance.localPlayer; } }
	

	protected override void DoActionImpl( InteractionContext context )
	{
		// This action only ever sets the lock and never releases it. With lockPlayer false, the
		// current lock state is left as it is.
		if (lockPlayer)
			ExplorableRoomLogic.instance.SetPlayerLock(true);
		ExplorableRoomLogic.instance.localPlayer.StopAvatar();
		player.SnapToTarget(target);
	}
}
}
