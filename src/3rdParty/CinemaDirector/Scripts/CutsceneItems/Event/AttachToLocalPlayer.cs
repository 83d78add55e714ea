/*
 * Parents the actor under the local player's transform when the cutscene item fires, but only in
 * play mode; Reverse leaves the actor where it is.
 */
using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// Event for setting the parent of a CinemaActor to the local player
    /// </summary>
    [CutsceneItem("Transform", "Attach To Local Player", CutsceneItemGenre.ActorEvent)]
    public class AttachToLocalPlayer : CinemaActorEvent
    {
        public Vector3 offset;
        public Vector3 rotation;

        public override void Trigger(GameObject actor)
        {
            if (Application.isPlaying)
            {
                actor.transform.parent = global::ExplorableRoomLogic.instance.localPlayer.transform;
                // Offset and rotation are assigned after parenting, so they are read in the
                // player's local space, with rotation as Euler angles in degrees.
                actor.transform.localPosition = offset;
                actor.transform.localRotation = Quaternion.Euler(rotation);
            }
        }

        public override void Reverse(GameObject actor)
        {
        }
    }
}
