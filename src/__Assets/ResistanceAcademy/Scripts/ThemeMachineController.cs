/*
 * Runs the theme machine panel, where a chain of question slots scrolls downward as the player
 * places answer cards into them, and a side column of counters tracks which question rewards are
 * claimed. ShowEngine reads the activity's definition and user data, and LoadMachineCoroutine
 * spawns the start question, its cards and one counter per rewarded question. SelectChoice makes a
 * floating copy of the pressed card, SlotChosen puts it into a slot, and SpawnNextQuestion follows
 * the answer's nextQuestionId to build the next piece. The spawning and resetting flags keep these
 * coroutines from overlapping, and TryClaimReward grants each reward once and saves progress.
 */
using UnityEngine;

namespace ResistanceAcademy
{
	using Item;

	using System.Collections;
	using System.Collections.Generic;

	public class ThemeMachineController : UIGamePanel
	{
		[SerializeField]
		private ThemeMachineQuestionController startingQuestionPrefab = null;

		[SerializeField]
		private ThemeMachineQuestionController[] questionSlotPrefabs = null;

		[SerializeField]
		private ThemeMachineQuestionController[] questionFeedbackPrefabs = null;

		[SerializeField]
		private ThemeMachineQuestionController[] deadEndPrefabs = null;

		[SerializeField]
		private ThemeMachineQuestionController[] machineEndPrefabs = null;

		[SerializeField]
		private ThemeMachineChoiceController choicePrefab = null;

		[SerializeField]
		private ThemeMachineRewardCounterController rewardCounterPrefab = null;

		[SerializeField]
		private Transform questionContainer = null;

		[SerializeField]
		private Transform choicesContainer = null;

		[SerializeField]
		private Transform rewardCountersContainer = null;

		[SerializeField]
		private UIButton resetButton = null;

		private ThemeMachineDefinition definition;
		private ThemeMachine machine;
		/// <summary>
		/// Ids whose rewards are already claimed; replaced by the user data's RewardQuestionIds on
		/// load and checked before any reward is granted.
		/// </summary>
		private List<int> collectedRewardQuestionIds = new List<int>();

		private UserThemeMachineData userData;

		/// <summary>
		/// Count of rewarded questions. It is also the row index for the next counter and the
		/// target that TryClaimReward compares against.
		/// </summary>
		private int totalRewards;

		private List<ThemeMachineChoiceController> spawnedChoices = new List<ThemeMachineChoiceController>();

		private Dictionary<int, ThemeMachineRewardCounterController> rewardCounters = new Dictionary<int, ThemeMachineRewardCounterController>();

		[SerializeField]
		private ParticleSystem explode = null;

		[SerializeField]
		private ParticleSystem aetherParticles = null;

		[SerializeField]
		private ParticleSystem rpParticles = null;

		[SerializeField]
		private ParticleSystem rewardParticle = null;

		/// <summary>
		/// One floating copy reused for every drag, built on first SelectChoice. It lives under
		/// questionContainer, so Reset's teardown destroys it and Reset nulls the field.
		/// </summary>
		private ThemeMachineChoiceController draggingChoice = null;
		/// <summary>
		/// The tray card that is switched off while its copy is dragged.
		/// </summary>
		private ThemeMachineChoiceController selectedChoice = null;

		private ThemeMachineQuestionController lastSpawnedQuestion;

		private UIScrollView scrollView;

		/// <summary>
		/// Time of the last SelectChoice; starting at -99 means the first release is never
		/// filtered.
		/// </summary>
		private float lastSelectTime = -99f;

		private CameraShakeTwoDimensions cameraShake;

		/// <summary>
		/// Counts slots and feedback pieces, but not end pieces. Its parity picks between two
		/// prefabs, and ScrollDown only scrolls once it reaches 2.
		/// </summary>
		private int questionsSpawned = 0;

		/// <summary>
		/// True for one frame after a left-button release that comes more than 0.3 s after a
		/// selection.
		/// </summary>
		private bool mouseUp;
		private bool spawning;
		private bool resetting;

		private void Awake()
		{
			scrollView = GetComponentInChildren<UIScrollView>();
			cameraShake = GetComponent<CameraShakeTwoDimensions>();
		}

		private void Update()
		{
			// Acts on the release one frame late. If a SlotChosen succeeded in between, it has
			// cleared selectedChoice and the card stays gone; otherwise the card comes back and
			// the copy is hidden.
			if(mouseUp)
			{
				if(selectedChoice != null)
				{
					selectedChoice.SetEnabled(true);
				}

				if(draggingChoice != null)
				{
					draggingChoice.gameObject.SetActive(false);
				}

				selectedChoice = null;
			}

			mouseUp = false;

			if(Input.GetMouseButtonUp(0))
			{
				// Ignores releases within 0.3 s of a selection, so a quick tap on a card leaves
				// its copy following the pointer.
				if(Time.time - lastSelectTime > 0.3f)
				{
					mouseUp = true;
				}
			}

			resetButton.isEnabled = !spawning;
		}

		public void ShowEngine(ActivityData activity)
		{
			// Does nothing when the activity or its definition is null.
			if(activity == null || activity.ActivityDefinition == null) return;

			definition = activity.ActivityDefinition as ThemeMachineDefinition;

			userData = activity.UserActivity as UserThemeMachineData;

			machine = definition.themeData;

			LoadMachine();
		}

		private void LoadMachine()
		{
			if(machine != null)
			{
				StartCoroutine(LoadMachineCoroutine());
			}
		}

		private IEnumerator LoadMachineCoroutine()
		{
			lastSpawnedQuestion = Instantiate(startingQuestionPrefab);
			// Passes isStart true so the start label is not jittered, and rewardClaimed false.
			lastSpawnedQuestion.Initialise(this, machine.startQuestion, false, true);
			lastSpawnedQuestion.transform.SetParent(questionContainer);
			lastSpawnedQuestion.transform.SetXPosLocal(-200f);
			questionsSpawned++;

			// The start question counts as the first spawned piece, so the next one scrolls the
			// view.
			for(int i = 0; i < machine.startQuestion.choices.Count; i++)
			{
				ThemeMachineChoiceController controller = Instantiate(choicePrefab);
				controller.transform.SetParent(choicesContainer);
				controller.Initialise(this, machine.startQuestion.choices[i]);
				spawnedChoices.Add(controller);
			}
			SpreadOutChoices();

			scrollView.UpdatePosition();

			if(userData != null)
			{
				collectedRewardQuestionIds = userData.RewardQuestionIds;
			}

			ThemeMachineRewardCounterController prevController = null;
			for(int i = 0; i < machine.questions.Count; i++)
			{
				ThemeMachineQuestion question = machine.questions[i];
				if(question.rewardType != ThemeMachineQuestion.RewardType.None)
				{
					// Counters appear one at a time, 0.15 s apart.
					yield return new WaitForSeconds(0.15f);
					// Abandons the load if a reset is running at this point.
					if(resetting) yield break;
					ThemeMachineRewardCounterController rewardCounter = Instantiate(rewardCounterPrefab);
					rewardCounter.Initialise(question, collectedRewardQuestionIds.Contains(question.id), rewardParticle);
					// The first counter gets the top pipe and, after the loop, the last gets the
					// bottom pipe; a single counter gets both.
					if(totalRewards == 0)
					{
						rewardCounter.SetFirst();
					}
					Transform t = rewardCounter.transform;
					t.SetParent(rewardCountersContainer);
					// Stacks counters 126 units apart, so the third one (totalRewards 2) sits at y
					// -252.
					t.localPosition = new Vector3(0, (totalRewards * -126), 0);
					rewardCounters[question.id] = rewardCounter;
					totalRewards++;
					prevController = rewardCounter;
				}
			}

			if(prevController != null)
			{
				prevController.SetLast();
			}
		}

		/// <summary>
		/// Destroys the question pieces (including the drag copy), the tray cards and the counters,
		/// and returns the scroll view to its start. collectedRewardQuestionIds is not cleared, so
		/// claimed rewards still show as claimed after the reload.
		/// </summary>
		private void Reset()
		{
			DestroyChildren(questionContainer);
			questionsSpawned = 0;

			for(int i = 0; i < spawnedChoices.Count; i++)
			{
				Destroy(spawnedChoices[i].gameObject);
			}
			spawnedChoices.Clear();

			DestroyChildren(rewardCountersContainer);
			rewardCounters.Clear();
			totalRewards = 0;

			scrollView.ResetPosition();
			scrollView.transform.localPosition = Vector3.zero;
			scrollView.UpdatePosition();

			draggingChoice = null;
			selectedChoice = null;
			mouseUp = false;
		}

		private void DestroyChildren(Transform parent)
		{
			// Unity defers Destroy to the end of the frame, so the children stay in place while
			// this loop walks them.
			foreach(Transform child in parent)
			{
				Destroy(child.gameObject);
			}
		}

		public void ResetMachine()
		{
			// A second request during a running reset is ignored.
			if(resetting) return;
			StartCoroutine(ResetMachineCoroutine());
		}

		private IEnumerator ResetMachineCoroutine()
		{
			resetting = true;

			// With an explosion effect set, the effect, sound, shake and physics play out over
			// about 0.85 s before the teardown. Without one, the machine is torn down and rebuilt
			// at once.
			if(explode != null)
			{
				explode.Play();
				AudioService.Instance.SFX.PlaySound("SND_UI_RA_ThemeMachine-ResetExplosion", transform, 1f, 0f, true);
				if(cameraShake != null)
				{
					cameraShake.Shake(10f);
				}
				yield return new WaitForSeconds(0.1f);

				Rigidbody[] rigidbodies = questionContainer.GetComponentsInChildren<Rigidbody>();
				for(int i = 0; i < rigidbodies.Length; i++)
				{
					// Pushes each body away from the world origin with an impulse of 4 to 6 and
					// adds a random spin about z.
					rigidbodies[i].AddForce(rigidbodies[i].transform.position.normalized * Random.Range(4f, 6f), ForceMode.Impulse);
					rigidbodies[i].AddTorque(0f, 0f, Random.value * Random.Range(8f, 12f), ForceMode.Impulse);
				}

				Rigidbody[] rigidbodies2 = choicesContainer.GetComponentsInChildren<Rigidbody>();
				for(int i = 0; i < rigidbodies2.Length; i++)
				{
					rigidbodies2[i].AddForce(rigidbodies2[i].transform.position.normalized * Random.Range(4f, 6f), ForceMode.Impulse);
					rigidbodies2[i].AddTorque(0f, 0f, Random.value * Random.Range(8f, 12f), ForceMode.Impulse);
				}

				Rigidbody[] rigidbodies3 = rewardCountersContainer.GetComponentsInChildren<Rigidbody>();
				for(int i = 0; i < rigidbodies3.Length; i++)
				{
					rigidbodies3[i].AddForce(rigidbodies3[i].transform.position.normalized * Random.Range(4f, 6f), ForceMode.Impulse);
					rigidbodies3[i].AddTorque(0f, 0f, Random.value * Random.Range(8f, 12f), ForceMode.Impulse);
				}

				yield return new WaitForSeconds(0.75f);
			}	
			Reset();
			LoadMachine();
			// Waits one frame so the rebuilt widgets exist before the panel refreshes and the
			// scroll position is reset again.
			yield return null;
			scrollView.panel.Refresh();
			scrollView.ResetPosition();
			scrollView.transform.localPosition = Vector3.zero;

			resetting = false;
		}

		/// <summary>
		/// Builds what follows a placed answer. A null question means the answer's nextQuestionId
		/// matched nothing, so after 1 s the answer is pulled back out of the last slot. Feedback
		/// pieces chain through their own nextQuestionId, so several can stack before a real
		/// question. End pieces are placed without being counted or becoming lastSpawnedQuestion,
		/// and they add no cards.
		/// </summary>
		private IEnumerator SpawnNextQuestion(ThemeMachineQuestion question)
		{
			// Drops the call if another spawn is running; each path clears the flag when it
			// finishes.
			if(spawning) yield break;
			spawning = true;

			if(question != null)
			{
				ThemeMachineQuestionController next;

				switch(question.questionType)
				{
					case ThemeMachineQuestion.QuestionType.Feedback:
						// Prefabs alternate by parity, e.g. with questionsSpawned at 3 index 1 is
						// used. Each piece is placed at the previous question's
						// nextQuestionPosition.
						next = SpawnQuestionControllerPrefab(questionFeedbackPrefabs[(questionsSpawned % 2)], question, lastSpawnedQuestion.nextQuestionPosition.position);
						questionsSpawned++;
						lastSpawnedQuestion = next;
						HideAllChoices();

						ThemeMachineQuestion nextQuestion = FindQuestion(question.nextQuestionId);
						if(nextQuestion != null)
						{
							if(next.GetComponent<Animation>() != null)
							{
								StartCoroutine(ScrollDown(400f));
								yield return new WaitForSeconds(next.GetComponent<Animation>().clip.length);
							}
							// Clears the flag before chaining so the recursive call is not dropped
							// by the guard above.
							spawning = false;
							StartCoroutine(SpawnNextQuestion(nextQuestion));
							yield break;
						}
						else
						{
							// A feedback piece with no valid follow-up ends the chain with no
							// cards left to pick.
							yield return StartCoroutine(ScrollDown(700f));
						}
						break;
					case ThemeMachineQuestion.QuestionType.DeadEnd:
						next = SpawnQuestionControllerPrefab(deadEndPrefabs[(questionsSpawned % 2)], question, lastSpawnedQuestion.nextQuestionPosition.position);
						yield return StartCoroutine(ScrollDown(700f));
						HideAllChoices();
						break;
					case ThemeMachineQuestion.QuestionType.MachineEnd:
						next = SpawnQuestionControllerPrefab(machineEndPrefabs[(questionsSpawned % 2)], question, lastSpawnedQuestion.nextQuestionPosition.position);
						yield return StartCoroutine(ScrollDown(700f));
						// A machine end also hides the cards and unlocks the next activity.
						EndReached();
						break;
					default:
						next = SpawnQuestionControllerPrefab(questionSlotPrefabs[(questionsSpawned % 2)], question, lastSpawnedQuestion.nextQuestionPosition.position);
						questionsSpawned++;
						lastSpawnedQuestion = next;
						yield return StartCoroutine(ScrollDown(700f));
						HideAllChoices();
						for(int i = 0; i < question.choices.Count; i++)
						{
							ThemeMachineChoiceController controller = Instantiate(choicePrefab);
							controller.transform.SetParent(choicesContainer);
							controller.Initialise(this, question.choices[i]);
							spawnedChoices.Add(controller);
						}
						SpreadOutChoices();
						break;
				}
			}
			else
			{
				yield return new WaitForSeconds(1f);
				lastSpawnedQuestion.RemoveChoice();
			}

			spawning = false;
		}

		/// <summary>
		/// Waits a frame for the new piece and recalculates the bounds. From the second spawned
		/// piece on, it springs the view down by amount from where it was, e.g. from y 100 with
		/// amount 700 it targets y 800.
		/// </summary>
		private IEnumerator ScrollDown(float amount)
		{
			Vector3 origPos = scrollView.transform.localPosition;

			yield return null;
			scrollView.UpdatePosition();

			if(questionsSpawned >= 2)
			{
				scrollView.MoveRelative(origPos);

				yield return null;
				var spring = SpringPanel.Begin(scrollView.gameObject, new Vector3(0, origPos.y + amount, 0), 10f);
				while(spring.enabled)
				{
					// Holding the left button during the spring stops it so the player can drag
					// the view.
					if(Input.GetMouseButton(0))
					{
						scrollView.DisableSpring();
						yield break;
					}
					yield return null;
				}
			}
		}

		private ThemeMachineQuestionController SpawnQuestionControllerPrefab(ThemeMachineQuestionController prefab, ThemeMachineQuestion question, Vector3 position)
		{
			ThemeMachineQuestionController newQuestion = Instantiate(prefab);		
			// The piece's reward shows as claimed when its id is already collected; the position
			// is set in world space after parenting.
			newQuestion.Initialise(this, question, collectedRewardQuestionIds.Contains(question.id));
			newQuestion.transform.SetParent(questionContainer);
			newQuestion.transform.position = position;
			return newQuestion;
		}

		private void SpreadOutChoices()
		{
			// Gives each card an equal share of the panel width, centred in its share: with width
			// 900 and 3 cards, the cards sit at x 150, 450 and 750.
			float totalSpaceForPerson = panel.width / spawnedChoices.Count;
			float nextPos = (totalSpaceForPerson / 2);
			for(int i = 0; i < spawnedChoices.Count; i++)
			{
				spawnedChoices[i].transform.SetXPosLocal(nextPos);
				nextPos += totalSpaceForPerson;
			}
		}

		private void HideAllChoices()
		{
			for(int i = 0; i < spawnedChoices.Count; i++)
			{
				spawnedChoices[i].Hide();
			}
			// Cards tween out and destroy themselves. The list is emptied at once so new cards can
			// be added while the old ones leave.
			spawnedChoices.Clear();
		}

		private void EndReached()
		{
			HideAllChoices();

			// Unlocks only when the user data has not unlocked it yet. The flag and the server
			// save happen in UnlockedNextActivity, and only on success.
			if(userData != null && !userData.UnlockedNextActivity)
			{
				LearningMachineController.Instance.UnlockNextActivity(userData.Key, UnlockedNextActivity);
			}
		}

		private void UnlockedNextActivity(bool success)
		{
			if(success)
			{
				userData.SetUnlockedNextActivity();
				TAExtensionRequestUtility.UpdateRAUserActivity(Singleton<GameCore>.Instance.SmartFox, null, userData);
			}
		}

		private ThemeMachineQuestion FindQuestion(int id)
		{
			// Linear search by id; returns null when no question matches.
			for(int i = 0; i < machine.questions.Count; i++)
			{
				ThemeMachineQuestion question = machine.questions[i];
				if(question.id == id)
				{
					return question;
				}
			}
			return null;
		}

		/// <summary>
		/// Called when a card is pressed. The drag copy gets its own UIPanel at depth 500 so it
		/// draws above the other panels, and it is set up as a non-choice with the pressed card's
		/// text and locked to the pointer. The previous tray card is restored before the new one is
		/// switched off, so only one card is out at a time.
		/// </summary>
		public void SelectChoice(ThemeMachineChoice choice, ThemeMachineChoiceController controller)
		{
			if(draggingChoice == null)
			{
				draggingChoice = Instantiate(choicePrefab);
				draggingChoice.transform.SetParent(questionContainer);
				GameObject clone = draggingChoice.gameObject;
				UIPanel p = clone.AddComponent<UIPanel>();
				p.depth = 500;
			}
			draggingChoice.gameObject.SetActive(true);
			draggingChoice.transform.position = Input.mousePosition;
			draggingChoice.Initialise(this, choice, false);
			draggingChoice.GetComponent<LockToMousePosition>().enabled = true;

			if(selectedChoice != null)
			{
				selectedChoice.SetEnabled(true);
			}

			selectedChoice = controller;
			selectedChoice.SetEnabled(false);

			lastSelectTime = Time.time;
		}

		public void SlotChosen(ThemeMachineQuestionController question)
		{
			// Called on a release or drop over a slot, and does nothing unless the drag copy is
			// showing. Clearing selectedChoice on success keeps Update from bringing the tray card
			// back; in every case the copy is then hidden.
			if(draggingChoice != null && draggingChoice.gameObject.activeSelf)
			{
				if(question.SetChoice(draggingChoice.GetChoicetext()))
				{
					ThemeMachineQuestion nextQuestion = FindQuestion(draggingChoice.Choice.nextQuestionId);
					StartCoroutine(SpawnNextQuestion(nextQuestion));
					selectedChoice = null;
				}
				draggingChoice.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Grants a question's reward once; an id that is already collected makes the call return
		/// false. RP and Aether add their amount and spawn particles at target. Item adds one of
		/// the item and shows a small item panel raised by 200 depth, starting at target. Then it
		/// records the id, updates the counter, sends analytics and, when there is user data, saves
		/// the claim.
		/// </summary>
		public bool TryClaimReward(ThemeMachineQuestion question, Transform target)
		{
			bool claimed = false;

			if(!collectedRewardQuestionIds.Contains(question.id))
			{
				switch(question.rewardType)
				{
					case ThemeMachineQuestion.RewardType.RP:
						{
							Item.ItemManager.Instance.AddItem("CUR_RP", question.rewardRpOrAetherAmount);
							Instantiate(rpParticles, target.position, Quaternion.identity);
							AudioService.Instance.UI.PlayUIAudio("ReceiveItem", 0.65f);
							break;
						}
					case ThemeMachineQuestion.RewardType.Aether:
						{
							Item.ItemManager.Instance.AddItem("CUR_Aether", question.rewardRpOrAetherAmount);
							Instantiate(aetherParticles, target.position, Quaternion.identity);
							AudioService.Instance.UI.PlayUIAudio("ReceiveAether", 0.65f);
							break;
						}
					case ThemeMachineQuestion.RewardType.Item:
						{
							ItemManager.Instance.AddItem(question.rewardItemKey, 1);
							UIItemGetSmallPanel panel = UIGamePanelManager.Instance.Show<UIItemGetSmallPanel>(false);
							UserItem item = new UserItem(question.rewardItemKey, 1);
							panel.Populate(item);

							panel.panel.depth += 200;
							panel.SetStartPosition(target.position);
							AudioService.Instance.UI.PlayUIAudio("ReceiveItem", 0.65f);
							AudioService.Instance.SFX.RequestAndPlaySound(item.defn.soundKey, transform, 1, 0, 1, false);
							break;
						}
				}

				claimed = true;
				collectedRewardQuestionIds.Add(question.id);
				rewardCounters[question.id].SetReward(question);
				string eventName = "RAThemeMachineReward";
				Plist parameters = new Plist();
				parameters.Add("key", definition.Key);
				parameters.Add("question", question.id);
				Log.TrackEvent(eventName, parameters);
				Log.TrackGA("RAThemeMachineReward:" + definition.Key + ":" + question.id);

				if(userData != null)
				{
					userData.AddRewardClaimed(question.id);

					// The clamp caps the count at totalRewards, so with 4 rewards the fourth claim
					// marks all rewards claimed and completes the activity.
					if(Mathf.Clamp(collectedRewardQuestionIds.Count, 0, totalRewards) >= totalRewards)
					{
						userData.SetAllRewardsClaimed();
						LearningMachineController.Instance.CompleteCurrentActivity();
					}

					TAExtensionRequestUtility.UpdateRAUserActivity(Singleton<GameCore>.Instance.SmartFox, null, userData);
				}
			}

			return claimed;
		}

		public void OpenBibleReader()
		{
			UIGamePanelManager.Instance.Show<BibleWindowController>(false);
		}

		public void OpenPostmanJournal()
		{
			UIGamePanelManager.Instance.Show<PostmansJournalController>(false);
		}

		public void OpenCallToAction()
		{
			UIGamePanelManager.Instance.Show<CallToActionPanel>(false);
		}

		public void CloseMachine()
		{
			Hide();
		}
	}
}
