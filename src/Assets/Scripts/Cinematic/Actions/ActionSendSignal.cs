/*
 * Passes the named signal to the explorable room through ProcessPropSignal when the action runs,
 * then logs it. Validation reports a missing signal name.
 */
using UnityEngine;
using InteractionSystem.Actions;
using CinemaDirector;

[CutsceneItemAttribute("Props", "SendSignal", CutsceneItemGenre.AnimationItem)]
public class ActionSendSignal : Action {

	protected override void DoActionImpl (InteractionContext context)
	{
		ExplorableRoomLogic.instance.ProcessPropSignal(signalName);
		Debug.Log("Sending Signal [" + signalName + "]");
	}

	public string signalName;

	public override string ValidityErrors
	{
		get
		{
			string errors = "";
			errors += base.ValidityErrors;
			if(string.IsNullOrEmpty(signalName))
			{
				errors += "\n[Signal Name] is NULL or Empty.";
			}
			return errors;
		}
	}
}
