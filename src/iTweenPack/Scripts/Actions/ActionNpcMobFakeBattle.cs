/*
 * Sets InFakeBattle to inFakeBattle on the Mob component of the npc supplied by ActionNpcBase.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("NPC Mobs", "MobFakeBattle", CutsceneItemGenre.GlobalItem)]
    public class ActionNpcMobFakeBattle : ActionNpcBase
    {
    	public bool inFakeBattle;
    	
    	protected override void DoActionImpl(InteractionContext context)
    	{
            npc.GetComponent<Mob>().InFakeBattle = inFakeBattle;
    	}
    }
}
