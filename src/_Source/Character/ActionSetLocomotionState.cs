/*
 * Cutscene NPC action that turns the NPC's locomotion on or off, calling EnableLocomotion or
 * DisableLocomotion according to locomotionState; by default the NPC can walk.
 */
using CinemaDirector;
using InteractionSystem.Actions;
using Prototyping;
using UnityEngine;

[CutsceneItem("NPC", "SetLocomotionState", CutsceneItemGenre.ActionClip)]
public class ActionSetLocomotionState : ActionNpcBase 
{
    public enum LocomotionState
    {
        CanWalk,
        CannotWalk,
    }

    public LocomotionState locomotionState = LocomotionState.CanWalk;

    protected override void DoActionImpl(InteractionContext context)
    {
        switch (locomotionState) 
        {
            case LocomotionState.CanWalk:
                npc.EnableLocomotion();
                break;
            case LocomotionState.CannotWalk:
                npc.DisableLocomotion();
                break;
        }

    }
}
