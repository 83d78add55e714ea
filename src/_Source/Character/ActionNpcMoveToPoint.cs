/*
 * Cutscene NPC action that sends the NPC toward Target's transform and finishes once the NPC no
 * longer reports that it is moving.
 */
using CinemaDirector;
using UnityEngine;

[CutsceneItem("NPC", "MoveToPoint", CutsceneItemGenre.ActionClip)]
public class ActionNpcMoveToPoint : ActionNpcBase
{
	public GameObject Target;

	protected override void DoActionImpl(InteractionContext context)
	{
		npc.MoveToTarget(Target.transform);
	}

	public override bool IsFinished
	{
		get
		{
			return !npc.IsMoving;
		}
	}

	public override string ValidityErrors
	{
		get
		{
			var errors = "";
			errors += base.ValidityErrors;
			// Target is required, because DoActionImpl reads its transform directly.
			if ( Target == null) {
				errors += "\n[Target] is not assigned.";
			}
			return errors;
		}
	}
}
