/*
 * Turns Repel on or off, per isRepelEnabled, on the Mob component of the npc supplied by
 * ActionNpcBase.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("NPC Mobs", "MobSetRepel", CutsceneItemGenre.GlobalItem)]
    public class ActionNpcMobSetRepel : ActionNpcBase
    {
        public bool isRepelEnabled;

        protected override void DoActionImpl(InteractionContext context)
        {
            npc.GetComponent<Mob>().Repel = isRepelEnabled;
        }
    }
}
