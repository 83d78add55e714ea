/*
 * Sets speed on the Mob component of the npc supplied by ActionNpcBase, default 1.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("NPC Mobs", "MobSetSpeed", CutsceneItemGenre.GlobalItem)]
    public class ActionNpcMobSetSpeed : ActionNpcBase
    {
        public float speed = 1.0f;
        
        protected override void DoActionImpl(InteractionContext context)
        {
            npc.GetComponent<Mob>().speed = speed;
        }
    }
}
