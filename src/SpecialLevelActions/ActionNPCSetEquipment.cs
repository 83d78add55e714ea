/*
 * On each run, fetches the NPCEquipmentHolder from the NPC's characterAnim object and passes it
 * the list of equipment flags.
 */
using InteractionSystem.Actions;
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;

[CutsceneItem("NPC", "Set Equipment", CutsceneItemGenre.GlobalItem)]
public class ActionNPCSetEquipment : ActionNpcBase
{
	NPCEquipmentHolder equipmentHolder;
	public List<bool> equipmentValues;

	protected override void DoActionImpl(InteractionContext context)
	{
		equipmentHolder = npc.avatar.characterAnim.GetComponent<NPCEquipmentHolder>();
		// if there are no values, return
		if ((equipmentHolder == null) || (equipmentValues.Count < 1))
			return;

		equipmentHolder.SetActiveFromValues (equipmentValues);
	}
}
