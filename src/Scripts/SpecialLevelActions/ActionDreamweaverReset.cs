/*
 * Sets the serialized DisplayWithAether reference's status to NotActive when the action runs.
 */
using InteractionSystem.Actions;
using UnityEngine;

public class ActionDreamweaverReset : InteractionSystem.Actions.Action {

	[SerializeField]
	private DisplayWithAether dreamweaver;

	protected override void DoActionImpl (InteractionContext context = null)
	{
		dreamweaver.UpdateStatus (DisplayWithAether.DWStatus.NotActive);
	}
}
