/*
 * Battle HUD panel that creates health bars, enables the run and help buttons, opens chat on
 * Return and runs a countdown timer. ShowTimerUi starts a coroutine tagged with a new countdownId.
 * Each second the coroutine updates the hand with the fraction of time left, and it starts a
 * warning sound at the threshold. When time runs out, it stops the countdown, plays the ran-out
 * sound and invokes the callback. StopCountdown, or a newer countdown, makes an older coroutine
 * exit without calling back.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Battle
{
	public class UIBattlePanel : UIGamePanel
	{
		#region Variables
		[SerializeField]
		private SpinnerController spinner;
		[SerializeField]
		private Transform healthBarParent;
		[SerializeField]
		private UIHealthBar healthBarPrefab;
		[SerializeField]
		private GameObject runUiParent;
		[SerializeField]
		private GameObject helpUiParent;
		[SerializeField]
		private GameObject timerUiParent;
		[SerializeField]
		private TweenPosition timerUiTweener;
		[SerializeField]
		private TimerHandController timerHand;
		[SerializeField]
		private float helpCooldownInSeconds = 1f;
		[SerializeField]
		private UIButton helpButton;
		[SerializeField]
		private UIButton runButton;

		private bool canChat = true;
		private bool isCountingDown = false;
		/// <summary>
		/// Generation counter: each coroutine keeps the id it started with and quits once the id
		/// has moved on.
		/// </summary>
		private int countdownId = 0;
		private const string timeRunningOutSound = "BattleTimeRunningOut";
		private const string timeRanOutSound = "BattleTimeRanOut";
		private const float timeRunningOutThreshold = 5f;
		private bool timeRunningOutSoundPlaying = false;
		#endregion Variables

		#region Properties
		public SpinnerController Spinner { get { return spinner; } }
		#endregion Properties

		#region Unity_Methods
		private void Awake()
		{
			// Puts the timer into its hidden state at startup. This touches AudioService and
			// InventoryPanelTouchManager, so both must exist by Awake.
			StopCountdown();
		}

		private void Update()
		{
			// Chat opens only when it is allowed and no chat panel is already among the panel
			// manager's children.
			if (canChat && Input.GetKeyUp(KeyCode.Return) && !UIGamePanelManager.Instance.GetComponentInChildren<UIChatPanel>())
			{
				// Opens chat panel
				UIChatPanel.TryOpenChat(true, false);
			}
		}

		private void OnDestroy()
		{
			// The warning sound is stopped only when the audio service has been created.
			if (AudioService.IsCreated)
            {
				AudioService.Instance.UI.StopUIAudio(timeRunningOutSound);
			}
		}
		#endregion Unity_Methods

		#region Public_Methods
		public UIHealthBar CreateHealthBar(CombatantViewController c)
		{
			UIHealthBar healthBar = Instantiate<UIHealthBar>(healthBarPrefab);

			// Each new bar is attached under healthBarParent.
			healthBarParent.transform.AddChild(healthBar.transform, true);
			return healthBar;
		}

		public void EnableRunUi(bool show)
		{
			if (runButton)
			{
				runButton.isEnabled = show;
			}
		}

		public void EnableHelpUi(bool show)
		{
			if (helpButton)
			{
				helpButton.isEnabled = show;
			}
		}

		public void EnableChat(bool enable, bool hideCurrent = false)
		{
			canChat = enable;
            if (hideCurrent)
            {
				HideChatPanel();
            }
		}

		public void HideChatPanel()
        {
			UIGamePanelManager.Instance.Hide<UIChatPanel>();
		}

		// Timer UI
		public void ShowTimerUi(float timeLeft, Action callback)
		{
			// A call made while a countdown is running is ignored, and its time and callback are
			// dropped.
			if (isCountingDown)
			{
				return;
			}
			if (timerUiTweener != null)
				timerUiTweener.PlayForward();
			else if (timerUiParent != null)
				timerUiParent.SetActive(true);

			isCountingDown = true;
			countdownId++;
			// For a timeLeft of 0 or less, the coroutine never yields, so the countdown stops and
			// the callback runs before this call returns.
			StartCoroutine(CountdownCoroutine(timeLeft, callback));
		}

		public void HideTimerUi()
		{
			StopCountdown();
		}

		// Countdown Coroutine
		public void StopCountdown() 
		{
			if (timerUiTweener != null)
				timerUiTweener.PlayReverse();
			else if (timerUiParent)
				timerUiParent.SetActive(false);

			isCountingDown = false;

			AudioService.Instance.UI.StopUIAudio(timeRunningOutSound);
			timeRunningOutSoundPlaying = false;
			// Stopping the timer also clears any inventory selection.
			InventoryPanelTouchManager.Instance.Deselect();
		}
		#endregion Public_Methods
		#region OnClick_Methods
		public void OnRunButtonPress()
		{
			BattleRoomLogic.Instance.Run();
		}

		public void OnHelpButtonPress()
		{
			BattleRoomLogic.Instance.CallForHelp();
			// This cooldown disables the help button, not the run button.
			StartCoroutine(RunButtonCooldownCoroutine());
		}
		#endregion OnClick_Methods

		// Disable Help Button For Some Time
		private IEnumerator RunButtonCooldownCoroutine()
		{
			// Without a help button there is nothing to cool down.
			if (!helpButton) yield break;

			helpButton.isEnabled = false;
			yield return new WaitForSeconds(helpCooldownInSeconds);
			helpButton.isEnabled = true;
		}

		// Timer and Manager for Ui Timer
		private IEnumerator CountdownCoroutine(float timeLeft, Action callback)
		{
			// For example, with timeLeft 10 the hand gets 1.0, 0.9 … 0.1 over ten one-second
			// ticks. The warning starts on the tick where 5 remains, and the callback runs after
			// about ten seconds. A fractional start such as 2.5 ticks at 2.5, 1.5 and 0.5, then
			// ends at -0.5.
			float totalTimeLeft = timeLeft;
			int myId = countdownId;
			while (timeLeft > 0 && isCountingDown && myId == countdownId)
			{
				if (timerHand)
				{
					timerHand.UpdateHand(timeLeft/totalTimeLeft); // Update Hand
				}

				if(!timeRunningOutSoundPlaying && timeLeft <= timeRunningOutThreshold)
                {
					AudioService.Instance.UI.PlayUIAudio(timeRunningOutSound);
					timeRunningOutSoundPlaying = true;
				}

				yield return new WaitForSeconds(1f);
				timeLeft--;
			}

			// A superseded coroutine leaves the newer countdown and its UI untouched.
			if (myId != countdownId) yield break;

			StopCountdown();

			// If StopCountdown ended the loop early, time is still positive, so no sound plays and
			// the callback is skipped.
			if (timeLeft <= 0)
			{
				AudioService.Instance.UI.PlayUIAudio(timeRanOutSound);
				callback();
			}
		}
	}
}
