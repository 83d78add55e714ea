/*
 * Shows the player's or a quest NPC's avatar through a dedicated camera and plays dialogue graphs
 * through dialogUI. Ring records a quest and starts a coroutine that waits until blocking panels
 * and any current dialog are gone, then answers: it opens the current task's opening dialogue,
 * stops the ring and plays the lens cover animation. The SaySomething overloads build or look up a
 * graph and show it after the same waits, with an optional one-shot callback. EndDialog
 * unsubscribes itself, may open the quest panel, restores the player view and HUD, and raises
 * hudChange. IsDialogShowing is the flag these waiting coroutines share.
 */
using System.Collections;
using BeldaRel;
using Logger;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xml;

public class UICommunicator : UIHUDElement
{
	public UISprite Cover;

	/* NEWSPAPER CLIPPING */
	public UIWidget NewspaperClippingWidget;
	public UISprite NewspaperClipping;

	/* QUEST TEXT */
	public GameObject UILabelQuestGameObject;

	public VisualAvatar Avatar;
	public VisualAvatar NpcAvatar;
	/// <summary>
	/// Whichever of Avatar or NpcAvatar is active; AdjustCameraHeight frames this one.
	/// </summary>
	private VisualAvatar currentAvatar;
	/// <summary>
	/// Key last loaded into NpcAvatar; UpdateVisual reloads the NPC only when the key differs.
	/// </summary>
	private string lastNpcKey = "";
	public Camera AvatarCamera;

	public ExecutionGraph dialog;
	public UIDialog dialogUI;

	/// <summary>
	/// Overwritten in Init, so an inspector value is replaced.
	/// </summary>
	public Vector3 dialogLocalPosition;

	public UITexture npcTexture;
	public UITexture playerTexture;

	public bool IsDialogShowing = false;
	public bool IsQuestShowing = false;
	public bool IsInitialised = false;
	/// <summary>
	/// Set by Ring and cleared by Answer. While true, later Ring calls keep the first quest.
	/// </summary>
	public bool IsRinging = false;

	/// <summary>
	/// Last quest passed to Ring or UpdateVisual. AnswerRinging dereferences it, so a quest must be
	/// set first.
	/// </summary>
	QuestSystem.Quest quest;

	public Animation ringAnimation;

	public GameObject dialogLight;
	public GameObject questLight;
	private const float telegraphAnchorPosition = -366f;
	/// <summary>
	/// Guards so each animation runs one at a time; a second start while one runs returns at once.
	/// </summary>
	private bool showingCoverCoroutineRunning = false;
	private bool showNewspaperCoroutineRunning = false;
	private const string npcLoadingImage = "GUI/UI_HUD_ItemLoadingSwirley";
	/// <summary>
	/// {0} is replaced by the NPC key to form the sound key.
	/// </summary>
	private const string dialogueSoundKey = "SND_Dialogue_{0}_QuestIssued";

	override protected void Start()
	{
		StartCoroutine(Init());
	}

	/// <summary>
	/// Shows the player avatar only after QuestManager reports Ready, then marks the component
	/// initialised.
	/// </summary>
	private IEnumerator Init()
	{
		dialogUI.gameObject.SetActive(false);
		dialogLocalPosition = new Vector3(0, 22, 0);

		questLight.SetActive(false);
		dialogLight.SetActive(false);
		Cover.gameObject.SetActive(false);

		while (!QuestSystem.QuestManager.Instance.Ready)
		{
			yield return 0;
		}

		UpdateVisual();
		IsInitialised = true;
	}

	public void UpdateAvatar()
	{
		if (Avatar != null)
		{
			Avatar.ChangePc(Singleton<GameCore>.Instance.PlayerAvatarConfig.ToString());
		}
	}

	/// <summary>
	/// With no quest, shows the player. With a quest, a MAIN quest takes its NPC from the current
	/// task and a SIDE quest from the giver; other types get no key. A missing key only logs.
	/// </summary>
	public void UpdateVisual(QuestSystem.Quest q = null)
	{
		if (q == null)
		{
			if (Avatar != null)
			{
				Avatar.ChangePc(Singleton<GameCore>.Instance.PlayerAvatarConfig.ToString());
				ShowPlayer(true, false);
			}
			playerTexture.gameObject.SetActive(true);
			npcTexture.gameObject.SetActive(false);
			currentAvatar = Avatar;
			StartCoroutine(AdjustCameraToShowHead());
		}
		else if (q != null)
		{
			quest = q;
			string key = null;

			// Listeners receive the quest type's name as the state string.
			hudChange(q.QuestType.ToString());

			if (quest.QuestType == QuestSystem.QuestType.MAIN)
			{
				if (quest.CurrentTask != null)
				{
					key = quest.CurrentTask.npcKey;
				}
			}
			else if (quest.QuestType == QuestSystem.QuestType.SIDE)
			{
				key = quest.GiverKey;
			}

			if (string.IsNullOrEmpty(key))
			{
				Debug.LogError("No NPC for this quest/task");
			}

			// The NPC is swapped in only while a dialog shows, so a ring alone keeps the player
			// view until BeginDialog calls this again.
			if (IsDialogShowing)
			{
				currentAvatar = NpcAvatar;
				ShowNpc(true, false);
				if(lastNpcKey != key)
				{
					NpcAvatar.ChangeNpc("Bundle:" + key);
				}
				StartCoroutine(AdjustCameraToShowHead(lastNpcKey != key));
				lastNpcKey = key;
			}
		}
	}

	/// <summary>
	/// Does nothing if the player is already current, unless forced. Callers pass adjustforHead
	/// false when a coroutine will adjust the camera once the avatar is ready.
	/// </summary>
	public void ShowPlayer(bool force = false, bool adjustforHead = true)
	{
		if ((currentAvatar != Avatar) || (force == true))
		{
			Avatar.gameObject.SetActive(true);
			NpcAvatar.gameObject.SetActive(false);
			currentAvatar = Avatar;

			if (adjustforHead)
			{
				AdjustCameraHeight();
			}
		}
	}

	public void ShowNpc(bool force = false, bool adjustforHead = true)
	{
		if ((currentAvatar != NpcAvatar) || (force == true))
		{
			Avatar.gameObject.SetActive(false);
			NpcAvatar.gameObject.SetActive(true);
			currentAvatar = NpcAvatar;

			if (adjustforHead)
			{
				AdjustCameraHeight();
			}
		}
	}

	/// <summary>
	/// Waits a frame for the NPC, then until the current avatar is Ready, so the head point exists
	/// before the camera moves.
	/// </summary>
	private IEnumerator AdjustCameraToShowHead(bool npcChanged = false)
	{
		if (currentAvatar == NpcAvatar)
		{
			yield return null;
		}

		while (currentAvatar == null || currentAvatar.Ready == false)
		{
			yield return null;
		}

		if (currentAvatar == NpcAvatar)
		{
			npcTexture.gameObject.SetActive(false);
			playerTexture.gameObject.SetActive(true);
			NameTag playerNameTag = currentAvatar.GetComponentInChildren<NameTag>();
			if (playerNameTag != null)
			{
				playerNameTag.Toggle(false);
			}

			yield return null;
		}

		AdjustCameraHeight();
	}

	/// <summary>
	/// The head point comes from a CommunicatorTargetPoint child if present, otherwise from the
	/// Mask attachment slot.
	/// </summary>
	private void AdjustCameraHeight()
	{
		if (currentAvatar == null || currentAvatar.Ready == false)
		{
			return;
		}

		Transform headPoint;

		CommunicatorTargetPoint targetPoint = currentAvatar.GetComponentInChildren<CommunicatorTargetPoint>();
		if (targetPoint != null)
		{
			headPoint = targetPoint.transform;
		}
		else
		{
			headPoint = currentAvatar.ReturnAttachmentPoint(VisualAvatar.AttachmentSlot.Mask);
		}

		if (headPoint != null && AvatarCamera != null)
		{
			// Places the camera 2 units along the avatar's forward at head height: an avatar at
			// the origin facing +z with its head at y 1.6 gives a camera at (0, 1.6, 2).
			Vector3 newCamPosition = currentAvatar.transform.position + (currentAvatar.transform.forward.normalized * 2);
			newCamPosition.y = headPoint.position.y;
			AvatarCamera.transform.position = newCamPosition;
		}
	}

	public void Ring(QuestSystem.Quest q, bool isNew)
	{
		Debug.LogWarning("[TELEGRAPH] - Ringing for quest " + q.key + " is new " + isNew);
		if (!IsRinging)
		{
			quest = q;

			UpdateVisual(q);

			IsRinging = true;
		}

		// Every call starts a waiting coroutine; the ones that finish after the ring is answered
		// see IsRinging false and exit.
		StartCoroutine(AnswerRingingWhenReady());
	}

	private IEnumerator AnswerRingingWhenReady()
	{
		// if sidequestcomplete is showing, wait until it has disappeared
		while (UIGamePanelManager.Instance.IsPanelShowing<UISideQuestCompletePanel>())
		{
			yield return null;
		}

		// if levelup is showing, wait until it has disappeared
		while (UIGamePanelManager.Instance.IsPanelShowing<UILevelUpPanel>())
		{
			yield return null;
		}

		while (UIGamePanelManager.Instance.IsPanelShowing<UIItemGetEngineerPanel>())
		{
			yield return null;
		}

		// if cutscene dialog' is showing, wait until it has disappeared
		bool waiting = true;
		// Each pass waits at least one frame and waits an extra frame while a foreground banter
		// panel exists, so this takes a frame even with no banter.
		while (waiting)
		{
			UIBanterPanel panel = UIGamePanelManager.Instance.GetPanel<UIBanterPanel>();
			yield return null;
			if (panel && panel.DialogType == UIDialog.DialogType.Foreground)
			{
				yield return null;
			}
			else
			{
				waiting = false;
			}
		}


		// if the dialog is showing, wait until it is no longer showing
		while (IsDialogShowing)
		{
			yield return null;
		}

		// OnClick may already have answered the ring while this was waiting.
		if (!IsRinging)
		{
			yield break;
		}

		AnswerRinging();

		StartCoroutine(ShowCover());
	}

	/// <summary>
	/// Shows one lens sprite for 0.45 s, then the other for 0.1 s, then hides the cover.
	/// </summary>
	private IEnumerator ShowCover()
	{
		if (!showingCoverCoroutineRunning)
		{
			showingCoverCoroutineRunning = true;
			Cover.gameObject.SetActive(true);
			Cover.spriteName = "UI_Hud_TranscoderLense02";
			yield return new WaitForSeconds(0.45f);
			Cover.spriteName = "UI_Hud_TranscoderLense01";
			yield return new WaitForSeconds(0.1f);
			Cover.gameObject.SetActive(false);
			showingCoverCoroutineRunning = false;
		}
	}

	/// <summary>
	/// Starts the clipping at the telegraph anchor with zero width, then each frame moves the right
	/// anchor offset 30 further from -329 (-329, -299, -269, ...) until the width reaches 725.
	/// </summary>
	private IEnumerator TriggerNewspaperExpansion()
	{
		if (!showNewspaperCoroutineRunning)
		{
			showNewspaperCoroutineRunning = true;
			float amount = -329;
			NewspaperClippingWidget.leftAnchor.Set(telegraphAnchorPosition, telegraphAnchorPosition);

			NewspaperClipping.width = 0;
			// Animate newspaper being pulled out of the telegraph
			while (NewspaperClipping.width < 725)
			{
				NewspaperClippingWidget.leftAnchor.Set(-334, -334);
				NewspaperClippingWidget.rightAnchor.Set(-329, amount);
				amount += 30f;
				yield return new WaitForEndOfFrame();
			}

			showNewspaperCoroutineRunning = false;
		}
	}

	private void Answer()
	{
		questLight.SetActive(false);
		ringAnimation.Stop();

		IsRinging = false;
	}

	public void ShowDialog(ExecutionGraph dialog)
	{
		this.dialog = dialog;
		BeginDialog();
	}


	/// <summary>
	/// IsDialogShowing is set before UpdateVisual so the quest's NPC branch runs.
	/// </summary>
	private void BeginDialog()
	{
		IsDialogShowing = true;

		UpdateVisual(quest);

		dialogUI.gameObject.SetActive(true);
		dialogUI.SetUpForCommunicator(dialog, this, dialogLocalPosition);
		dialogUI.OnDialogEnd += EndDialog;
		AudioService.Instance.UI.PlayUIAudio("TelegraphPopout", 0f);

		dialogLight.SetActive(true);
	}

	/// <summary>
	/// Incomplete quests open the description panel and completed ones the completion panel, each
	/// filled with the quest.
	/// </summary>
	private void ShowQuest(QuestSystem.Quest quest)
	{
		SideQuestPanelController panel;
		if (!quest.IsCompleted)
		{
			panel = UIGamePanelManager.Instance.Show<SideQuestDescriptionPanelController>(false);
		}
		else
		{
			panel = UIGamePanelManager.Instance.Show<SideQuestCompletePanelController>(true);
		}
		panel.Populate(quest);
	}

	void EndDialog()
	{
		// remove itself
		dialogUI.OnDialogEnd -= EndDialog;

		if ( quest != null )
		{
			// The quest panel opens only for a new quest, and the status is reset so it does not
			// open again.
			if (quest.ToShowStatus == QuestSystem.Quest.UpdateStatus.NewQuest)
			{
				ShowQuest(quest);
			}
			quest.ToShowStatus = QuestSystem.Quest.UpdateStatus.None;
		}

		if (dialogUI != null)
		{
			dialogUI.Hide();
		}

		// Clearing this releases coroutines waiting in AnswerRingingWhenReady and
		// SaySomethingWithWait.
		IsDialogShowing = false;
		UpdateVisual();
		dialogUI.gameObject.SetActive(false);
		dialogLight.SetActive(false);

		// Read before hudChange is raised; the HUD elements are restored only when the HUD is
		// showing.
		bool isHudShowing = (UIGamePanelManager.Instance.TheHUD && UIGamePanelManager.Instance.TheHUD.IsShowing);
		Debug.Log("Ending communicator dialog, hudshowing=" + isHudShowing);

		hudChange("CommunicatorOff");

		if (isHudShowing)
		{
			UIGamePanelManager.Instance.TheHUD.ShowElement(HUDElement.MenuItems);
			UIGamePanelManager.Instance.TheHUD.ShowElement(HUDElement.MenuButton);
			UIGamePanelManager.Instance.TheHUD.ShowElement(HUDElement.InventoryBar);
			UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(false);
		}

		ExplorableRoomLogic.instance.playerCamera.usingZoom = true;
	}

	/// <summary>
	/// A click advances an open dialog first; otherwise it answers a ring, or with neither, opens
	/// the stats panel.
	/// </summary>
	public void OnClick()
	{
		if (dialogUI.gameObject.activeSelf)
		{
			dialogUI.Next();
		}
		else
		{
			if (IsRinging)
			{
				AnswerRinging();
			}
			else
			{
				var stats = UIGamePanelManager.Instance.Show<UIStatsPanel>(false);
				stats.Initialise();
			}
		}
	}

	/// <summary>
	/// With no dialog open, shows the current task's opening dialogue. During a MAIN quest dialog
	/// it replaces the dialog only if the graph key differs; a SIDE quest shows nothing here. In
	/// every case the ring is cleared.
	/// </summary>
	private void AnswerRinging()
	{
		if (!IsDialogShowing)
		{
			if (quest.CurrentTask != null && quest.CurrentTask.initDialogue != null)
			{
				ShowDialog(quest.CurrentTask.initDialogue);
				PlayQuestGiverDialogueSound(quest.CurrentTask.initDialogue.npcKey);
			}
		}
		else if (IsDialogShowing && quest.QuestType == QuestSystem.QuestType.MAIN)
		{
			if (quest.CurrentTask != null && quest.CurrentTask.initDialogue != null && dialog.graphKey != quest.CurrentTask.initDialogue.graphKey)
			{
				ShowDialog(quest.CurrentTask.initDialogue);
				PlayQuestGiverDialogueSound(quest.CurrentTask.initDialogue.npcKey);
			}
		}
		quest.ToShowStatus = QuestSystem.Quest.UpdateStatus.None;
		Answer();
	}

	/// <summary>
	/// Plays when there is no quest, or for a MAIN quest only while its current task is the first
	/// one; SIDE quests get no sound.
	/// </summary>
	private void PlayQuestGiverDialogueSound(string npcKey)
	{
		if (!string.IsNullOrEmpty(npcKey))
		{
			// For a main quest, only play the sound on its first task.
			if (quest != null)
			{
				if (quest.QuestType == QuestSystem.QuestType.MAIN)
				{
					if (quest.tasks.Count > 0 && quest.CurrentTask != null && quest.CurrentTask == quest.tasks[0])
					{
						AudioService.Instance.SFX.RequestAndPlaySound(string.Format(dialogueSoundKey, npcKey), this.transform, 1.0f, 0.3f, 1.5f, false);
					}
				}
			}
			else
			{
				AudioService.Instance.SFX.RequestAndPlaySound(string.Format(dialogueSoundKey, npcKey), this.transform, 1.0f, 0.3f, 1.5f, false);
			}
		}
	}

	public void SaySomethinWithText(string npcKey, string text, UIDialog.Callback onComplete = null)
	{
		// Wraps the text in a one-node Dialogue graph so it can reuse the graph-based path.
		var textDialog = @"<exg name='Quest initial text'>
                  <node id='0' type='Dialogue'>
                    <text>" + text + @"</text>  
                  </node> 
                </exg>";

		var node = XMLNodeHandler.convert(textDialog);
		ExecutionGraph quest = new ExecutionGraph();
		quest.FromXML(node);
		SaySomething(npcKey, quest, onComplete);
	}

	public void SaySomething(string npcKey, string dialogKey, UIDialog.Callback onComplete = null)
	{
		if (string.IsNullOrEmpty(dialogKey))
		{
			return;
		}

		// An empty key returns earlier without showing anything.
		var quest = QuestSystem.QuestManager.Instance.GetDialogueByKey(dialogKey);
		SaySomething(npcKey, quest, onComplete);
	}

	public void SaySomething(string npcKey, BeldaRel.ExecutionGraph graph, UIDialog.Callback onComplete = null)
	{
		StartCoroutine(SaySomethingWithWait(npcKey, graph, onComplete));
	}

	private IEnumerator SaySomethingWithWait(string npcKey, BeldaRel.ExecutionGraph graph, UIDialog.Callback onComplete = null)
	{
		// if sidequestcomplete is showing, wait until it has disappeared
		while (UIGamePanelManager.Instance.IsPanelShowing<UISideQuestCompletePanel>())
		{
			yield return null;
		}

		// if levelup is showing, wait until it has disappeared
		while (UIGamePanelManager.Instance.IsPanelShowing<UILevelUpPanel>())
		{
			yield return null;
		}

		// if cutscene dialog' is showing, wait until it has disappeared
		bool waiting = true;
		while (waiting)
		{
			UIBanterPanel panel = UIGamePanelManager.Instance.GetPanel<UIBanterPanel>();
			yield return null;
			if (panel && panel.DialogType == UIDialog.DialogType.Foreground)
			{
				yield return null;
			}
			else
			{
				waiting = false;
			}
		}

		// if the dialog is showing, wait until it is no longer showing
		while (IsDialogShowing)
		{
			yield return null;
		}

		// Set before ShowDialog so other waiting coroutines keep waiting.
		IsDialogShowing = true;
		StartCoroutine(ShowCover());
		ShowDialog(graph);
		PlayQuestGiverDialogueSound(npcKey);
		// Runs after BeginDialog's UpdateVisual, so this NPC replaces any NPC taken from the
		// current quest.
		ShowNPCInTelegraph(npcKey);
		dialogUI.gameObject.SetActive(true);
		dialogUI.SetUpForCommunicator(dialog, this, dialogLocalPosition);
		// BeginDialog already added EndDialog once. The removal and re-add leave exactly one
		// subscription (1, then 0, then 1).
		dialogUI.OnDialogEnd -= EndDialog;
		dialogUI.OnDialogEnd += EndDialog;

		if (onComplete != null)
		{
			UIDialog.Callback onCommunicatorFinished = null;
			// The wrapper removes itself after its first call, so onComplete fires only for this
			// dialog.
			onCommunicatorFinished = () =>
			{
				onComplete();
				dialogUI.OnDialogEnd -= onCommunicatorFinished;
			};
			dialogUI.OnDialogEnd += onCommunicatorFinished;
		}

		dialogLight.SetActive(true);
	}

	private void ShowNPCInTelegraph(string npcKey)
	{
		// Reloads the NPC on every call, regardless of lastNpcKey.
		currentAvatar = NpcAvatar;
		NpcAvatar.ChangeNpc("Bundle:" + npcKey);
		lastNpcKey = npcKey;
		ShowNpc(true, false);
		StartCoroutine(AdjustCameraToShowHead(lastNpcKey != npcKey));
	}

	public delegate void HUDStateChange(string state);

	/// <summary>
	/// Raised with a quest type name or "CommunicatorOff". The empty default delegate keeps it
	/// non-null, so raising it needs no null check.
	/// </summary>
	public event HUDStateChange hudChange = delegate { };
}
