/*
 * Shows one answer card inside a clamp and passes presses on it to the owning
 * ThemeMachineController. Initialise must run first, because it caches the collider, animation and
 * position tween that SetEnabled, Hide and OnPress use. The controller then calls SetEnabled to
 * swap a card in or out while its copy is dragged, and Hide to tween the card away and destroy it.
 */
namespace ResistanceAcademy
{
	using System.Collections;
	using UnityEngine;

	/// <summary>
	/// Displays a choice in a clamp for the theme machine.
	/// </summary>
	public class ThemeMachineChoiceController : MonoBehaviour
	{
		/// <summary>
		/// Types of endings available (if no end, continue).
		/// </summary>
		public enum EndType
		{
			None,
			DeadEnd,
			MachineEnd
		}

		/// <summary>
		/// Gets the choice.
		/// </summary>
		/// <value>The choice.</value>
		public ThemeMachineChoice Choice
		{
			get;
			private set;
		}

		[SerializeField]
		private UnityEngine.GameObject choiceGO = null;

		[SerializeField]
		private UnityEngine.GameObject clampGO = null;

		[SerializeField]
		private UILabel label = null;

		private ThemeMachineController controller;
		private Animation _anim;
		private Collider _collider;

		private TweenPosition tweenInOut;

		private const string CLAMP_ANIM = "ClampOpen";

		/// <summary>
		/// isChoice false is how the controller builds its floating drag copy: the collider and
		/// clamp stay off, so the copy catches no presses and does not tween in.
		/// </summary>
		public void Initialise(ThemeMachineController controller, ThemeMachineChoice choice, bool isChoice = true)
		{
			this.controller = controller;
			this.Choice = choice;
			label.text = choice.text;

			_collider = GetComponent<Collider>();
			_collider.enabled = isChoice;
			_anim = GetComponent<Animation>();

			clampGO.SetActive(isChoice);

			tweenInOut = GetComponent<TweenPosition>();

			if(isChoice)
			{
				// Snaps to the tween's start height so the card stays out of place until the
				// delayed tween-in.
				transform.SetYPosLocal(tweenInOut.from.y);
				StartCoroutine(WaitAndTweenIn());
			}
		}

		private IEnumerator WaitAndTweenIn()
		{
			// Waits one tween duration plus 0.1 s, so cards that HideCoroutine is reversing out
			// over the same duration are gone before these arrive.
			yield return new WaitForSeconds(tweenInOut.Duration + 0.1f);
			tweenInOut.PlayForward();
		}

		public string GetChoicetext()
		{
			if(Choice != null)
			{
				return Choice.text;
			}
			else
			{
				return ("");
			}
		}

		public void SetEnabled(bool enabled)
		{
			choiceGO.SetActive(enabled);

			_collider.enabled = enabled;
			if(enabled)
			{
				_anim[CLAMP_ANIM].speed = -1;
				// Starts the clamp from the mirrored point of its timeline before playing it
				// backwards, e.g. a 1 s clip at 0.3 s restarts at 0.7 s.
				_anim[CLAMP_ANIM].time = GetComponent<Animation>()[CLAMP_ANIM].length - _anim[CLAMP_ANIM].time;
			}
			else
			{
				_anim[CLAMP_ANIM].speed = 1;
			}
			_anim.Play(CLAMP_ANIM);

			AudioService.Instance.UI.PlayUIAudio(enabled ? "ThemeMachinePicketClampClose" : "ThemeMachinePicketClampOpen");
		}

		/// <summary>
		/// Hide this instance from the player.
		/// </summary>
		public void Hide()
		{
			StartCoroutine(HideCoroutine());
		}

		/// <summary>
		/// Hides this instance.
		/// </summary>
		private IEnumerator HideCoroutine()
		{
			_collider.enabled = false;
			tweenInOut.PlayReverse();
			yield return new WaitForSeconds(tweenInOut.Duration);
			Destroy(gameObject);
		}

		private void OnPress(bool down)
		{
			// Only the mouse (-1) or the first touch (0) counts, and only on press down, which
			// starts a drag in the controller.
			if(UICamera.currentTouchID == -1 || UICamera.currentTouchID == 0)
			{
				if(down)
				{
					if(Choice != null)
					{
						controller.SelectChoice(Choice, this);
					}
				}
			}
		}
	}
}
