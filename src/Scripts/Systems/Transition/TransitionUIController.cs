/*
 * Abstract overlay base that TransitionManager shows, hides and feeds loading progress to.
 */
using UnityEngine;

namespace Transition
{
	public abstract class TransitionUIController : MonoBehaviour
	{
		public abstract void UpdateProgress(float progress);
		public abstract void Show(bool show);
		public abstract void Destroy();
	}
}
