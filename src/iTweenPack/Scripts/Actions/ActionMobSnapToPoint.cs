/*
 * Snaps Mob to Target's position and orientation through SnapToTarget, with no finish wait beyond
 * the base.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("Mobs", "MobSnapToPoint", CutsceneItemGenre.GlobalItem)]
    public class ActionMobSnapToPoint : Action
    {
        public Mob Mob;
        public GameObject Target;

    	protected override void DoActionImpl(InteractionContext context)
    	{
    		// snap to position and orientation
            Mob.SnapToTarget(Target.transform);
    	}
    }
}
