/*
 * Sets the crane claw's vertical target to a fixed position at the given speed, through the
 * inherited driver.
 */
using InteractionSystem.Actions;
using UnityEngine;

public class ActionCraneClawMoveVertical : ActionCraneClawBase {

	public float position;
	[Tooltip ("0 will use previous assigned speed")]
	public float speed;

	protected override void DoActionImpl (InteractionContext context = null)
	{
		driver.SetTargetVertPosition (position, speed);
	}
}
