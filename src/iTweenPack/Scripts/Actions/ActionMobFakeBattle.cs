/*
 * Copies inFakeBattle into the mob's InFakeBattle flag, doing nothing when no mob is assigned.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("Mobs", "MobFakeBattle", CutsceneItemGenre.GlobalItem)]
    public class ActionMobFakeBattle : Action
    {
    	public Mob mob;
    	public bool inFakeBattle;
    	
    	protected override void DoActionImpl(InteractionContext context)
    	{
    		if(mob == null) return;
    		
    		mob.InFakeBattle = inFakeBattle;
    	}
    }
}
