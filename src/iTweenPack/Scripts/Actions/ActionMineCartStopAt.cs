/*
 * Tells the resolved path follower to stop at waypoint. The action finishes once the follower sits
 * on that waypoint index with zero speed, or at once when no follower exists.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("MineCarts", "Stop At", CutsceneItemGenre.GlobalItem)]
    public class ActionMineCartStopAt : ActionMineCartBase
    {
        public int waypoint;

        protected override void DoActionImpl(InteractionContext context)
        {
            if (pathFollower)
            {
                pathFollower.StopAtPoint(waypoint);
            }
        }

        public override bool IsFinished {
            get {
                return (pathFollower == null) ||
                    (pathFollower.curWPIndex == waypoint &&
                    pathFollower.unitsPerSecond == 0);
            }
        }
    }
}
