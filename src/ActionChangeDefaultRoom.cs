/*
 * Records roomKey as the quest manager's global "lastRegion" value through a one-entry dictionary
 * update. It reports an editor validity error when roomKey is empty.
 */
using InteractionSystem.Actions;
using UnityEngine;
using CinemaDirector;
using InteractionSystem;
using System.Collections.Generic;
using Item;

[CutsceneItemAttribute("Player", "ChangeDefaultRoom", CutsceneItemGenre.ActionItem)]
public class ActionChangeDefaultRoom : global::InteractionSystem.Actions.Action
{
    public string roomKey;

    protected override void DoActionImpl (InteractionContext context)
    {
        Dictionary<string, string> update = new Dictionary<string, string>();
        update.Add("lastRegion",roomKey);
        QuestSystem.QuestManager.Instance.UpdateGlobal(update);
    }

    /// <summary>
    /// Appends to the base class's errors, with one newline-prefixed line per problem.
    /// </summary>
    public override string ValidityErrors
    {
        get
        {
            var errors = "";

            // Base stuff.
            errors += base.ValidityErrors;

            if (string.IsNullOrEmpty (roomKey))
            {
                errors += "\n[Room Key] is NULL.";
            }

            return errors;
        }
    }
}
