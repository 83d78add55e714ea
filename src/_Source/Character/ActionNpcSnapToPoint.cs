/*
 * Cutscene NPC action that snaps the NPC to Target and finishes once the NPC's position equals
 * Target's.
 */
using CinemaDirector;
using InteractionSystem;
using InteractionSystem.Manager;
using UnityEngine;
using Vectrosity;

[CutsceneItem("NPC", "SnapToPoint", CutsceneItemGenre.ActionClip)]
public class ActionNpcSnapToPoint : ActionNpcBase
{
    public Transform Target;

	protected override void DoActionImpl(InteractionContext context)
	{
		npc.SnapToTarget(Target);
	}

    public override string ValidityErrors
    {
        get
        {
            var errors = "";
            errors += base.ValidityErrors;

            if (Target == null)
                errors += "\n[Target] is not assigned.";

            return errors;
        }
    }

	public override bool IsFinished
	{
        get
        {
            // Unity's Vector3 == is an approximate comparison. Once it holds, a user-saved prop
            // has its cached entry updated, so the new position is recorded.
            if (npc.position == Target.position)
            {
                if (prop.isUserSaved)
                    InteractionSystem.Manager.PropManager.Instance.UpdateCachedProp(prop);

                return true;
            }
            else
                return false;
        }
	}

}
