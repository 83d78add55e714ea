/*
 * Fades a single network message label in and out, and lifts its camera above other cameras while
 * a scene transition runs.
 */
using UnityEngine;

namespace Requests
{
	public class RequestUIController : MonoBehaviour
	{
		[SerializeField]
		private TweenAlpha networkIssuesFadeTween;
		[SerializeField]
		private GameObject networkIssuesParent;
		[SerializeField]
		private UILabel messgeLabel;
		[SerializeField]
		private Camera cam;

		private bool wasTransitioning;

		private void Awake()
		{
			DontDestroyOnLoad(this.gameObject);
			HideNetworkMessage(null);
		}

		/// <summary>
		/// Starts true so the HideNetworkMessage call in Awake actually runs and fades the message
		/// out.
		/// </summary>
		private bool isShowingMessage = true;

		private void Update()
		{
			bool isTransitioning = Transition.TransitionManager.IsTransitioning;
			if (this.wasTransitioning != isTransitioning)
			{
				this.cam.depth = ((!isTransitioning) ? -1f : 100f);
				this.wasTransitioning = isTransitioning;
			}
		}

		public void ShowNetworkMessage(string message)
		{
			if (this.isShowingMessage || string.IsNullOrEmpty(message))
			{
				return;
			}

			Log.TrackInfo("Requests", "Showing network message=" + message);

			messgeLabel.text = message;
			networkIssuesFadeTween.PlayForward();
			isShowingMessage = true;
		}

		/// <summary>
		/// A new message is ignored while one is showing. When given a message, this hides only if
		/// the label still shows that text; null hides whatever is shown.
		/// </summary>
		public void HideNetworkMessage(string message = null)
		{
			if (!isShowingMessage || message != null && message != messgeLabel.text)
			{
				return;
			}

			Log.TrackInfo("Requests", "Hiding network message=" + message);
			this.networkIssuesFadeTween.PlayReverse();
			isShowingMessage = false;
		}
	}
}
