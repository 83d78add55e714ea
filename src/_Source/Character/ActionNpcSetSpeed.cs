/*
 * Cutscene NPC action that sets the NPC's speed to a fixed value, 1 by default.
 */
using CinemaDirector;
using UnityEngine;

[CutsceneItem("NPC", "SetSpeed", CutsceneItemGenre.ActionClip)]
public class ActionNpcSetSpeed : ActionNpcBase {
    public float speed = 1.0f;
    
	protected override void DoActionImpl(InteractionContext context) {
		npc.speed = speed;
	}
}
