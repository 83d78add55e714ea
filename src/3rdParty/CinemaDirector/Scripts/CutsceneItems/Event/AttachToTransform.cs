using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// Event for setting a transform as a the parent of a CinemaActor.
	/// </summary>
	[CutsceneItem("Transform", "Attach To Transform", CutsceneItemGenre.ActorEvent)]
	public class AttachToTransform : CinemaActorEvent
	{
		public Transform target;
        public Vector3 offset;
        public Vector3 rotation;

		public override void Trigger(GameObject actor)
		{
			if (Application.isPlaying)
			{
                // Parent first, so offset and the Euler rotation in degrees are taken in the
                // target's local space. Only runs in play mode.
                actor.transform.parent = target;
                actor.transform.localPosition = offset;
                actor.transform.localRotation = Quaternion.Euler(rotation);
			}
		}
		public override void Reverse(GameObject actor)
		{
        }
	}
}
