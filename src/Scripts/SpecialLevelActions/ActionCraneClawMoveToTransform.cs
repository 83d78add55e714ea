/*
 * Sends a crane claw toward an assigned transform's world position, through the inherited driver:
 * x and z set the horizontal target, and y sets the vertical target only when includeY is true.
 */
using InteractionSystem.Actions;
using UnityEngine;

public class ActionCraneClawMoveToTransform : ActionCraneClawBase {

	public Transform publicTransform;
	public bool includeY = true;
	public float verticalSpeed;
	public float horizontalSpeed;

	protected override void DoActionImpl (InteractionContext context = null)
	{
		SetTargetPosition ();
	}

	public void SetTargetPosition ()
	{
		driver.SetTargetHorPosition (new Vector2 (publicTransform.position.x, publicTransform.position.z), horizontalSpeed);
		if (includeY) {
			driver.SetTargetVertPosition (publicTransform.position.y, verticalSpeed);
		}
	}

	public override bool IsFinished {
		get {
			if (
				!driver.IsAtPositionX (publicTransform.position.x) || 
				!driver.IsAtPositionZ (publicTransform.position.z) ||
				(!driver.IsAtPositionY (publicTransform.position.y) && includeY)
			) {
				// Sends the targets again on every unfinished poll, so a transform that moves
				// keeps being followed.
				SetTargetPosition ();
				return false;
			}
			return true;
		}
	}
}
