using InteractionSystem.Actions;
using UnityEngine;
using CinemaDirector;

/// <summary>
/// Sets an array of game objects to active or inactive.
/// </summary>
[CutsceneItem("GameObject", "SetActiveMulti", CutsceneItemGenre.GlobalItem)]
public class ActionSetActiveMultiGameObjects : InteractionSystem.Actions.Action
{
	public GameObject[] targets;
	public bool state = true;
	protected override void DoActionImpl(InteractionContext context)
	{
		// activate/ deactivate each game object
		foreach (GameObject target in targets)
		{
			// Objects are set in array order. An empty array changes nothing.
			target.SetActive(state);
		}
	}

	/// <summary>
	/// Returns an error message if the action has not been set up correctly.
	/// </summary>
	public override string ValidityErrors
	{
		get {
			string strErr = "";
			strErr += base.ValidityErrors;
			// An empty array is reported as an error, even though the action would just do
			// nothing.
			if (targets.Length>0)
			{
				for (int i = 0; i<targets.Length; i++)
				{ if (targets[i] == null)
					{
						strErr += string.Format("\nElement {0} of [targets] is null.",i);
					}
				}
			}
			else {
				strErr += "\n[targets] is empty.";
			}
			return strErr;
		}
	}
}
