/*
 * Cutscene NPC action that pathfinds the NPC to Target's position and facing, optionally with its
 * collider disabled on the way. IsFinished polls pathfinding and turns the collider back on once
 * it stops. PostAction updates the cached prop for user-saved props.
 */
using CinemaDirector;
using InteractionSystem;
using InteractionSystem.Manager;
using UnityEngine;

[CutsceneItem("NPC", "WalkToPoint", CutsceneItemGenre.ActionClip)]
public class ActionNpcWalkToPoint : ActionNpcBase
{
    public GameObject Target;
    public bool IgnoreInteractions;

    private Collider npcCollider;

    public override string ValidityErrors
    {
        get
        {
            var errors = "";
            errors += base.ValidityErrors;

            if(Target == null)
                errors += "\n[Target] is not assigned.";

            return errors;
        }
    }

    /// <summary>
    /// Shorthand for Target.transform; Target must be assigned.
    /// </summary>
    Transform trans
    {
        get
        {
            return Target.transform;
        }
    }

    protected override void DoActionImpl(InteractionContext context)
    {
        if (IgnoreInteractions)
        {
            npcCollider = npc.GetComponent<Collider>();

            if (npcCollider != null)
                npcCollider.enabled = false;
        }
        // The arrival rotation is Target's forward direction as euler angles; for example, a
        // forward of (0,0,-1) gives a yaw of 180.
        npc.PathFind(trans.position, Quaternion.LookRotation(trans.forward).eulerAngles, true);
    }


    protected override void PostAction()
    {
        if (prop.isUserSaved)
            InteractionSystem.Manager.PropManager.Instance.UpdateCachedProp(prop);
    }

    public override bool IsFinished
    {
        get
        {
            // After pathfinding stops, each poll turns the collider back on; repeating this has no
            // further effect.
            if (!npc.IsPathFinding)
                if(IgnoreInteractions)
                    if (npcCollider != null)
                        npcCollider.enabled = true;


            return !npc.IsPathFinding;
        }
    }
}
