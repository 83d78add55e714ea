/*
 * Places a named prop instantly at Target's position and rotation. PreAction looks up and caches
 * the prop from the current room, and DoActionImpl copies the pose onto it.
 */
using UnityEngine;
using InteractionSystem.Actions;
using CinemaDirector;

[CutsceneItemAttribute("Props", "SnapToPoint", CutsceneItemGenre.AnimationItem)]
public class ActionPropSnapToPoint : Action
{
	public Transform Target;
	public string propName;

	private Prop prop;

	protected override void PreAction ()
	{
		ExplorableRoomLogic ERL = (Singleton<GameCore>.Instance.CurrentRoomObject as ExplorableRoomLogic);
		prop = ERL.FindProp(propName);
	}

	public override string ValidityErrors
	{
		get
		{
			string errors = "";
			errors += base.ValidityErrors;
			if(string.IsNullOrEmpty(propName))
			{
				errors += "\n[Prop Name] is NULL or Empty.";
			}
			return errors;
		}
	}

	#region implemented abstract members of Action
	protected override void DoActionImpl (InteractionContext context)
	{
		// A name that matched no prop only logs and leaves the scene unchanged.
		if(prop == null)
		{
			Debug.Log("The prop is NULL");
			return;
		}
		prop.transform.position = Target.position;
		prop.transform.rotation = Target.rotation;
	}
	#endregion
}
