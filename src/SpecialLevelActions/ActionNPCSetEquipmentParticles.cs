/*
 * On each run, fetches the NPCParticleHolder from the NPC's characterAnim object and passes it the
 * inspector-hidden list of particle flags.
 */
using InteractionSystem.Actions;
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;

[CutsceneItem("NPC", "Set Equipment_Particles", CutsceneItemGenre.GlobalItem)]
public class ActionNPCSetEquipmentParticles : ActionNpcBase
{
	NPCParticleHolder particleHolder;
	[HideInInspector]
	public List<bool> particleValues;

	protected override void DoActionImpl(InteractionContext context)
	{
		particleHolder = npc.avatar.characterAnim.GetComponent<NPCParticleHolder>();
		
		// Stops without change when the holder is missing or the list is empty.
		if ((particleHolder == null) || (particleValues.Count < 1))
			return;

		particleHolder.SetActiveFromValues (particleValues);
	}
}
