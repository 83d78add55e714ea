/*
 * Reparents a named prop under the given transform when the action runs. A key that matches no
 * prop is ignored.
 */
using UnityEngine;
using InteractionSystem.Actions;
using CinemaDirector;

[CutsceneItemAttribute("Props", "SetParent", CutsceneItemGenre.AnimationItem)]
public class ActionSetPropParent : Action
{
	public string propKey;
	public Transform parent;

	override protected void DoActionImpl (InteractionContext context)
	{
		Prop prop = ExplorableRoomLogic.instance.FindProp(propKey);
		if(prop != null)
		{
			// World position is kept only when a parent is given. With a null parent, the prop
			// moves to the scene root and its local coordinates become its world coordinates.
			prop.transform.SetParent(parent, parent != null);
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
