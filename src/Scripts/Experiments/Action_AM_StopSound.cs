/*
 * Stops the sound named soundName on target through AudioService, using this action's own
 * transform when no target is set; IsFinished turns true once that call returns.
 */
using CinemaDirector;
using InteractionSystem.Actions;
using System;
using UnityEngine;

[CutsceneItem("Audio", "AM_StopSound", CutsceneItemGenre.WaitItem)]
public class Action_AM_StopSound : InteractionSystem.Actions.Action
{
    public Transform target;
    public string soundName = "";

    private bool isDone = false;

    protected override void DoActionImpl(InteractionContext context)
    {
        isDone = false;
        // The fallback is stored in target, so later runs reuse this transform.
        if (target == null)
        {
            target = this.transform;
        }

        Debug.Log("[AUDIO] Stopping sound " +soundName+" from playing on " + target.name+".");
        AudioService.Instance.SFX.StopSoundOnTransform(soundName, target, 0f);
        isDone = true;
    }

    public override bool IsFinished { get { return isDone; } }

    /// <summary>
    /// Appends a message to the base errors when soundName is null or empty.
    /// </summary>
    public override string ValidityErrors
    {
        get
        {
            string result = "";
            result += base.ValidityErrors;
            if (string.IsNullOrEmpty(soundName))
            {
                result += "/n[Sound Name] is not set to a string value.";
            }
            return result;
        }
    }
}
