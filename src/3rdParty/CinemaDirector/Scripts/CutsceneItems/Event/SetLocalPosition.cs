/*
 * Cutscene actor event that moves the actor to localPosition relative to its current parent when
 * fired, skipping a null actor; reversing leaves the position unchanged.
 */
using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// An Actor Event for setting an Actor's localPosition.
    /// </summary>
    [CutsceneItem("Transform", "Set Local Position", CutsceneItemGenre.ActorEvent)]
    public class SetLocalPosition : CinemaActorEvent
    {
        public Vector3 localPosition;

        public override void Trigger(GameObject actor)
        {
            if (actor != null)
            {
                actor.transform.localPosition = localPosition;
            }
        }

        public override void Reverse(GameObject actor)
        {
        }
    }
}
