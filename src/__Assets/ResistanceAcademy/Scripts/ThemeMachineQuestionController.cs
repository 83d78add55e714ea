/*
 * Drives one piece of the machine's chain, whether a question slot, a feedback piece or an end
 * piece. Initialise fills the label, waits for the piece's animation before showing any reward,
 * and hides the next-slot connector on end pieces. The controller calls SetChoice when an answer
 * is placed and RemoveChoice when the answer leads nowhere. ClaimReward and Restart pass requests
 * on to the controller.
 */
namespace ResistanceAcademy
{
	using System.Collections;
	using UnityEngine;

	public class ThemeMachineQuestionController : MonoBehaviour
	{
		[SerializeField]
		private UILabel label = null;

		[SerializeField]
		private UILabel choiceLabel = null;

		[SerializeField]
		private GameObject choiceGO = null;

		[SerializeField]
		private GameObject nextSlotGO = null;

		[SerializeField]
		private UISprite light = null;

		[SerializeField]
		private ThemeMachineRewardController reward = null;

		public Transform nextQuestionPosition;

		private ThemeMachineController controller;

		private ThemeMachineQuestion question;

		private bool setChoice = false;

		private bool rewardClaimed;

		private const string LIGHT_ON_SPRITE = "UI_FE_Spinner_LightOn";
		private const string LIGHT_OFF_SPRITE = "UI_FE_Spinner_LightOff";

		public void Initialise(ThemeMachineController controller, ThemeMachineQuestion question, bool rewardClaimed, bool isStart = false)
		{
			// The coroutine sets the fields before its first yield, so the controller can use the
			// piece right after this call.
			StartCoroutine(InitialiseCoroutine(controller, question, rewardClaimed, isStart));
		}


		private IEnumerator InitialiseCoroutine(ThemeMachineController controller, ThemeMachineQuestion question, bool rewardClaimed, bool isStart = false)
		{
			this.controller = controller;
			this.question = question;

			label.text = question.text;
			// Non-start pieces shift their label's parent by a random -50..49 horizontally and
			// -10..9 vertically.
			if(!isStart && label.parent != null)
			{
				Vector3 pos = label.parent.transform.position;
				pos.x += Random.Range(-50, 50);
				pos.y += Random.Range(-10, 10);
				label.parent.transform.position = pos;
			}

			this.rewardClaimed = rewardClaimed;

			if(reward != null)
			{
				if(question.rewardType != ThemeMachineQuestion.RewardType.None)
				{
					reward.gameObject.SetActive(false);
					if(GetComponent<Animation>() != null)
					{
						// The reward appears three quarters of the way through the spawn clip,
						// e.g. 0.6 s into a 0.8 s clip.
						yield return new WaitForSeconds(GetComponent<Animation>().clip.length * 0.75f);
					}
					reward.gameObject.SetActive(true);
					reward.Populate(question, rewardClaimed);
				}
				else
				{
					reward.gameObject.SetActive(false);
				}
			}

			if(nextSlotGO != null)
			{
				bool isEnd = (question.questionType == ThemeMachineQuestion.QuestionType.DeadEnd
				|| question.questionType == ThemeMachineQuestion.QuestionType.MachineEnd);
				nextSlotGO.SetActive(!isEnd);
			}
		}

		public bool SetChoice(string choiceText)
		{
			// Accepts only the first answer. It returns false when an answer is already set, there
			// is no choice label or the text is empty, and in that case the controller spawns
			// nothing.
			if(!setChoice && choiceLabel != null && choiceText != "")
			{
				setChoice = true;
				choiceLabel.text = choiceText;
				choiceGO.SetActive(true);
				light.spriteName = LIGHT_ON_SPRITE;

				AudioService.Instance.UI.PlayUIAudio("ConnectPicket");

				return true;
			}
			else
			{
				return false;
			}
		}

		public void RemoveChoice()
		{
			// Clears the slot so SetChoice accepts an answer again.
			setChoice = false;
			choiceLabel.text = "";
			choiceGO.SetActive(false);
			light.spriteName = LIGHT_OFF_SPRITE;
		}

		public void Restart()
		{
			controller.ResetMachine();
		}

		public void ClaimReward()
		{
			if(!rewardClaimed)
			{
				bool claimed = controller.TryClaimReward(question, reward.GetIconTransform());
				if(claimed)
				{
					rewardClaimed = true;
				}
				// Greys the button after any attempt, even one the controller refused because the
				// id was already collected.
				reward.DisableClaimButton();
			}
		}

		private void OnPress(bool down)
		{
			if(UICamera.currentTouchID == -1 || UICamera.currentTouchID == 0)
			{
				// A release over the slot and an NGUI drop both end a drag here. Whichever comes
				// second is ignored, because SlotChosen has already hidden the copy.
				if(!down)
				{
					controller.SlotChosen(this);
				}
			}
		}

		private void OnDrop()
		{
			if(UICamera.currentTouchID == -1 || UICamera.currentTouchID == 0)
			{
				controller.SlotChosen(this);
			}
		}
	}
}
