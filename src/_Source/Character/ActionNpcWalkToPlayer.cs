/*
 * Cutscene NPC action that makes the NPC follow the local player. It finishes once FollowTarget is
 * cleared, and continuous decides whether following ends on collision.
 */
using CinemaDirector;
using UnityEngine;

[CutsceneItem("NPC", "WalkToPlayer", CutsceneItemGenre.ActionClip)]
public class ActionNpcWalkToPlayer : ActionNpcBase
{
    public bool continuous;
    
    protected override void DoActionImpl(InteractionContext context)
    {
        npc.FollowTarget = ExplorableRoomLogic.instance.localPlayer;

        if (!continuous)
            npc.endFollowOnCollision = true;

        else npc.endFollowOnCollision = false;
    }

    public override bool IsFinished
    {
        get { return npc.FollowTarget == null; }
    }
}
