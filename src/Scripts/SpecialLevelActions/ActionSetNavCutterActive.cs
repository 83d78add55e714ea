/*
 * Enables or disables a list of Pathfinding NavmeshCut components, each to its stored state, after
 * calling the base action's DoActionImpl. Null entries are skipped.
 */
using InteractionSystem.Actions;
using Pathfinding;
using UnityEngine;
using System.Collections.Generic;

public class ActionSetNavCutterActive : InteractionSystem.Actions.Action
{
	[SerializeField, HideInInspector]
	public List<NavCutData> navCutStates = new List<NavCutData>();

	protected override void DoActionImpl(InteractionContext context = null)
	{
		base.DoActionImpl(context);
		for (int i = 0; i < navCutStates.Count; ++i)
		{
			if (navCutStates[i].targetNavCut != null)
			{
				// Toggles only the component's enabled flag, not its game object.
				navCutStates[i].targetNavCut.enabled = navCutStates[i].activeState;
			}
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
			// Flags an empty list and each null cut by index. The messages still say [targets].
			if (navCutStates.Count>0)
			{
				for (int i = 0; i<navCutStates.Count; i++)
				{ if (navCutStates[i].targetNavCut == null)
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
	[System.Serializable]
	public class NavCutData
	{
		public NavmeshCut targetNavCut;
		public bool activeState;
	}
}
