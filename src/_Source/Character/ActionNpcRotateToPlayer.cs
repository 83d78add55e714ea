/*
 * Cutscene NPC action that turns the NPC to face the local player and counts as finished at once,
 * without waiting for the turn.
 */
using CinemaDirector;
using UnityEngine;

[CutsceneItem("NPC", "WalkToPlayer", CutsceneItemGenre.ActionClip)]
public class ActionNpcRotateToPlayer : ActionNpcBase
{
    public bool continuous;
    
    protected override void DoActionImpl(InteractionContext context)
    {
        npc.RotateToFace(ExplorableRoomLogic.instance.localPlayer.transform);
    }

    public override bool IsFinished
    {
        get { return true; }
    }
}
