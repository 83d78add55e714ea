using InteractionSystem.Actions;
using UnityEngine;
using CinemaDirector;

/// <summary>
/// Sets a transform a to a new value.
/// </summary>
[CutsceneItem("GameObject", "SetTransform", CutsceneItemGenre.GlobalItem)]
public class ActionSetTransform : InteractionSystem.Actions.Action
{
	///<summary>
	/// The transform to modify.
	/// </summary>
	public GameObject Target;
	
	///<summary>
	/// The new value of the transform.
	/// </summary>
	public Transform Value;
	public bool RandomTargetFromChildren = false;

	protected override void DoActionImpl(InteractionContext context)
	{
		Transform valueNew;
		// One direct child of Value is picked uniformly, since the upper bound of Random.Range is
		// exclusive. Value itself is used when it has no children.
		if (RandomTargetFromChildren && (Value.transform.childCount > 0)) {
			valueNew = Value.transform.GetChild (Random.Range(0,Value.transform.childCount));
		} else {
			valueNew = Value.transform;
		}
		Target.transform.Set(valueNew, false);
	}

	/// <summary>
	/// Returns an error message if the action has not been set up correctly.
	/// </summary>
	public override string ValidityErrors
	{
		get {
			string strErr = "";
			strErr += base.ValidityErrors;
			if (Target == null)
				strErr += "[Target] is null.\n";
			
			if (Value == null)
				strErr += "[Value] is null.\n";

			return strErr;
		}
	}
}
