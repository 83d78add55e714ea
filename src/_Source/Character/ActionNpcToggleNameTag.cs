/*
 * Cutscene NPC action that shows or hides the first NameTag found under the NPC, and logs when the
 * NPC has none.
 */
using CinemaDirector;
using InteractionSystem;
using UnityEngine;

[CutsceneItem("NPC", "ToggleNameTag", CutsceneItemGenre.ActionClip)]
public class ActionNpcToggleNameTag : ActionNpcBase {
	public bool show = true;

	protected override void DoActionImpl(InteractionContext context) {
		var nameTag = npc.GetComponentInChildren<NameTag>();
		if(nameTag) {
			Debug.Log("Switching name tag " + show + " for " + npc.name);
			nameTag.Toggle(show);
		}
		else {
			Debug.Log("Name tag does not exist for " + npc.name);
		}
	}
}
