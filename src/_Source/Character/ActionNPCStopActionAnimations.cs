/*
 * Cutscene NPC action that makes the resolved NPC's avatar stop the looped action animation it is
 * playing.
 */
using CinemaDirector;
using InteractionSystem.Actions;

[CutsceneItem("NPC", "StopActionAnimation", CutsceneItemGenre.ActionClip)]
public class ActionNPCStopActionAnimations : ActionNpcBase
{
    protected override void DoActionImpl(InteractionContext context)
    {
        npc.avatar.StopLoopedActionAnimation();
    }
}
