/*
 * Opens the crane claw when open is true and closes it otherwise, through the inherited driver.
 */
using InteractionSystem.Actions;

public class ActionCraneClawOpenClose : ActionCraneClawBase {

	public bool open;

	protected override void DoActionImpl (InteractionContext context = null)
	{
		if (open) {
			driver.CraneOpenClaw ();
		} else {
			driver.CraneCloseClaw ();
		}
	}
}
