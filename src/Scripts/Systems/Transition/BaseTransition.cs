using System;
using System.Collections;
using Bundles;

namespace Transition
{
	// A move to another room, run by TransitionManager: change the server room, then load the room while Progress goes from 0 to 1.
	public abstract class BaseTransition
	{
		public abstract string RoomKey { get; }
		public float Progress { get; protected set; }
		public bool IsOk { get; protected set; }

		protected BaseTransition()
		{
			IsOk = true;
		}

		public abstract BundleKey ToBundleKey();

		public virtual void ChangeRoom(Action<bool> onFinish)
		{
			Progress = 0f;
			Log.TrackInfo("Transition", GetType().Name + " changing to room=" + RoomKey);
		}

		public abstract IEnumerator LoadCoroutine();
	}
}
