/*
 * Starts a transition to another explorable room. GameCore builds the transition data from
 * targetRoomID and targetSpawnName, and TransitionManager runs it. ValidityErrors requires both
 * strings to be non-empty.
 */
using UnityEngine;
using CinemaDirector;
using Transition;

[CutsceneItemAttribute("Player", "ChangeRoom", CutsceneItemGenre.ActionItem)]
public class ActionChangeRoom : InteractionSystem.Actions.Action
{
    public string targetRoomID;
    /// <summary>
    /// This spawn point name is used when none is set in the editor; an empty value fails
    /// validation.
    /// </summary>
    public string targetSpawnName = "default";

    protected override void DoActionImpl (InteractionContext context)
    {
        TransitionManager.GoToExplorableRoom ( Singleton<GameCore>.Instance.GetExplorableRoomTransitionData (targetRoomID, targetSpawnName));
    }
	
	
	
	
    public override string ValidityErrors
    {
        get
        {
            var errors = "";

            // Base stuff.
            errors += base.ValidityErrors;

            if (string.IsNullOrEmpty (targetRoomID))
            {
                errors += "\n[Target Room ID] is NULL.";
            }

            if (string.IsNullOrEmpty (targetSpawnName))
            {
                errors += "\n[Target Spawn Name] is NULL or Empty.";
            }

            return errors;
        }
    }
}
