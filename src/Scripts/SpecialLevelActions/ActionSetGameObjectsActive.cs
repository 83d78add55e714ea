/*
 * Applies a list of per-object active states after running the base action's DoActionImpl. The
 * list is serialized but hidden from the default inspector. Entries are applied in list order.
 */
using InteractionSystem.Actions;
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;

public class ActionSetGameObjectsActive : InteractionSystem.Actions.Action
{
	[SerializeField, HideInInspector]
	public List<GameObjectData> gameObjectStates = new List<GameObjectData>();

	protected override void DoActionImpl(InteractionContext context = null)
	{
		base.DoActionImpl(context);
		for (int i = 0; i < gameObjectStates.Count; ++i)
		{
			// Null targets are skipped here, but ValidityErrors still reports them.
			if (gameObjectStates[i].targetGameObject != null)
			{
				gameObjectStates[i].targetGameObject.SetActive(gameObjectStates[i].activeState);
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
			// An empty list is an error. With three entries and index 1 null, one line naming
			// element 1 is added.
			if (gameObjectStates.Count>0)
			{
				for (int i = 0; i<gameObjectStates.Count; i++)
				{ if (gameObjectStates[i].targetGameObject == null)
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
	public class GameObjectData
	{
		public GameObject targetGameObject;
		public bool activeState;
	}
}
