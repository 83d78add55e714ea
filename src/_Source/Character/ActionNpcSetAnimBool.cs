/*
 * Cutscene NPC action that sets a named bool parameter on the NPC avatar's animator. An empty name
 * is a validity error, and the action then does nothing.
 */
using CinemaDirector;
using UnityEngine;

[CutsceneItem("NPC", "SetAnimBool", CutsceneItemGenre.ActionClip)]
public class ActionNpcSetAnimBool : ActionNpcBase {
	public string parameter = "";
	public bool value = true;

	protected override void DoActionImpl(InteractionContext context) {
		if(!string.IsNullOrEmpty(parameter)) {
			npc.avatar.SetAnimatorBool(parameter, value);
		}
	}

	public override string ValidityErrors
	{
		get
		{
			var errors = "";
			errors += base.ValidityErrors;

			if (string.IsNullOrEmpty(parameter))
				errors += "\n[Parameter] is not assigned to a string value.";

			return errors;
		}
	}
}
