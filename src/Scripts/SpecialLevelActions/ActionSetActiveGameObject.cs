using InteractionSystem.Actions;
using UnityEngine;
using CinemaDirector;

/// <summary>
/// Sets a game object's state to active, or inactive depending on the state value.
/// </summary>
[CutsceneItem("GameObject", "SetActive", CutsceneItemGenre.GlobalItem)]
public class ActionSetActiveGameObject : InteractionSystem.Actions.Action
{
	
	/// <summary>
	/// The target object to control.
	/// </summary>
	public GameObject Target;

	/// <summary>
	/// True to activate game object, false to deactivate.
	/// </summary>
	public bool state = true;

	protected override void DoActionImpl(InteractionContext context)
	{
		// A missing Target calls Trace and returns instead of reaching SetActive.
		if (Target == null)
		{
			Trace();
			return;
		}

		Target.SetActive(state);
	}
	
	/// <summary>
	/// Returns an error message if the action has not been set up correctly.
	/// </summary>
	public override string ValidityErrors
	{
		get {
			string strErr = "";
			strErr += base.ValidityErrors;

			// Reported here as well, since DoActionImpl only traces it.
			if (Target == null)
				strErr += "\n[Target] is null.";

			return strErr;
		}
	}
}
