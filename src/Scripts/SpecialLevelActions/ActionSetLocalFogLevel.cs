/*
 * Changes the room's local fog override through the fog controller on
 * ExplorableRoomLogic.instance. The override can be set instantly, tweened at tweenSpeed, or
 * removed.
 */
using InteractionSystem.Actions;
using CinemaDirector;
using UnityEngine;

[CutsceneItem("Fog", "SetLocalFogLevel", CutsceneItemGenre.GlobalItem)]
public class ActionSetLocalFogLevel : InteractionSystem.Actions.Action
{
	public enum ChangeType {Instant, Tween, RemoveLocalOverride}
	public ChangeType changeType;
	public float targetLevel;
	public float tweenSpeed = 0.25f;
	public bool shouldOverrideGlobalFog = true;

	/// <summary>
	/// Returns the value of the IsReady property.
	/// </summary>
	public override bool IsReady
	{
		// True only when the room singleton, its fog controller and that controller's IsReady are
		// all present and true. The check stops at the first null.
		get { return ExplorableRoomLogic.instance != null &&
					 ExplorableRoomLogic.instance.fogController != null &&
					 ExplorableRoomLogic.instance.fogController.IsReady; }
	}

	protected override void DoActionImpl(InteractionContext context)
	{
		RoomFogController fogController = ExplorableRoomLogic.instance.fogController;
		// Does nothing when the controller reports global fog and shouldOverrideGlobalFog is
		// false.
		if (fogController.IsGlobalFog(true) && !shouldOverrideGlobalFog) { return; }
		switch (changeType)
		{
			case ChangeType.Instant:
				// Instant is the same override call with a speed of 0.
				fogController.SetLocalFogOverride(targetLevel, 0);
				break;
			case ChangeType.Tween:
				fogController.SetLocalFogOverride(targetLevel, tweenSpeed);
				break;
			case ChangeType.RemoveLocalOverride:
				fogController.ResetLocalOverride();
				break;
		}
	}
}
