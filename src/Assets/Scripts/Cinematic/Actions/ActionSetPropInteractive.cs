/*
 * Sets a named prop's interactive flag when the action runs. The prop is looked up at that moment,
 * not cached earlier.
 */
using UnityEngine;
using InteractionSystem.Actions;
using CinemaDirector;

[CutsceneItemAttribute("Props", "SetInteractive", CutsceneItemGenre.AnimationItem)]
public class ActionSetPropInteractive : Action
{
	public bool interactive = true;
	public string propKey;

	override protected void DoActionImpl (InteractionContext context)
	{
		Prop prop = ExplorableRoomLogic.instance.FindProp(propKey);
		// A key that matches no prop is skipped silently.
		if(prop != null)
		{
			prop.IsInteractive = interactive;
		}
	}

	public override string ValidityErrors
	{
		get
		{
			string errors = "";
			errors += base.ValidityErrors;
			if(string.IsNullOrEmpty(propKey))
			{
				errors += "\n[Prop Key] is NULL or Empty.";
			}
			return errors;
		}
	}
}
