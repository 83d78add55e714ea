/*
 * Sets the resolved path follower's unitsPerSecond to speed, default 1; does nothing when no
 * follower was found.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("MineCarts", "Set Speed", CutsceneItemGenre.GlobalItem)]
    public class ActionMineCartSpeed : ActionMineCartBase
    {
        public float speed = 1f;

        protected override void DoActionImpl(InteractionContext context)
        {
            if (pathFollower)
                pathFollower.unitsPerSecond = speed;
        }
    }
}
