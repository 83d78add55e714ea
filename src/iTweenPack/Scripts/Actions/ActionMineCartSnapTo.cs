/*
 * Snaps the resolved path follower to waypoint and, when updateSpeed is set, replaces its
 * unitsPerSecond with speed; without a follower nothing happens.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("MineCarts", "Snap To", CutsceneItemGenre.GlobalItem)]
    public class ActionMineCartSnapTo : ActionMineCartBase
    {
        public int waypoint;
        public bool updateSpeed;
        public float speed;

        protected override void DoActionImpl(InteractionContext context)
        {
            if (pathFollower)
            {
                pathFollower.SnapToPoint(waypoint);
                if (updateSpeed)
                    pathFollower.unitsPerSecond = speed;
            }
        }
    }
}
