/*
 * Starts Mob path-finding to Target's position, facing along Target's forward axis given as Euler
 * angles, and finishes once the mob stops path-finding.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("Mobs", "MobWalkToPoint", CutsceneItemGenre.GlobalItem)]
    public class ActionMobWalkToPoint : Action
    {
        public Mob Mob;
        public GameObject Target;
        Transform trans { get { return Target.transform; } }

        protected override void DoActionImpl(InteractionContext context)
        {
            Mob.PathFind(trans.position, Quaternion.LookRotation(trans.forward).eulerAngles, true, null);
        }

        public override bool IsFinished
        {
            get
            {
                return !Mob.IsPathFinding;
            }
        }
    }
}
