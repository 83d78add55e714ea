using UnityEngine;
using CinemaDirector;

namespace CinemaDirector
{
    /// <summary>
    /// Event for setting the local player as the actor of the track group
    /// </summary>
    [CutsceneItem("Transform", "Set Local Player", CutsceneItemGenre.ActorEvent)]
    public class SetLocalPlayerAsActor : CinemaActorEvent
    {
        public override void Trigger(GameObject actor)
        {
            Debug.Log("SetLocalPlayerAsActor");
            // Runs only in play mode and only when the event sits in an actor track group. The
            // actor argument is not used.
            if (Application.isPlaying && ActorTrackGroup != null)
            {
                // We want to reassign actor.
                ActorTrackGroup.Actor = global::ExplorableRoomLogic.instance.localPlayer.transform;
            }
        }

        public override void Reverse(GameObject actor)
        {
        }
    }
}
