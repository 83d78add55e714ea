/*
 * Cutscene NPC action that fires a named animation trigger on the NPC's avatar, and flags an empty
 * trigger name when the action is validated.
 */
using CinemaDirector;
using InteractionSystem;
using UnityEngine;

[CutsceneItem("NPC", "Animation", CutsceneItemGenre.ActionClip)]
public class ActionNpcAnimation : ActionNpcBase
{
    public string Trigger;

    protected override void DoActionImpl(InteractionContext context)
    {
        npc.avatar.PlayAnimation(Trigger);
    }

    public override string ValidityErrors
    {
        get
        {
            var errors = "";
            // Adds to the base errors, so a missing NPC key and a missing trigger are both
            // reported, each on its own line.
            errors += base.ValidityErrors;
            if (string.IsNullOrEmpty(Trigger))
            {
                errors += "\n[Trigger] is not assigned to a string value.";
            }
            return errors;
        }
    }
}
