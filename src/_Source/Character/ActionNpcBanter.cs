/*
 * Cutscene NPC action that shows dialogue for an NPC, either in a banter panel anchored at the NPC
 * or through the HUD communicator. The dialogue graph comes from DialogKey if set, else from
 * inline Text wrapped into a one-node XML graph, else from the NPC's default dialogue. PreAction
 * resolves the NPC (except for the communicator) and can disable its collider. DoActionImpl picks
 * the route by dialogType, and PostAction restores facing, the pre-banter animation and the
 * collider. Each route has its own finish flag, and IsFinished reads the one that matches
 * dialogType.
 */
using System.Collections;
using CinemaDirector;
using BeldaRel;
using InteractionSystem;
using InteractionSystem.Actions;
using UnityEngine;
using Xml;
using Action = InteractionSystem.Actions.Action;

[CutsceneItem("NPC", "Banter", CutsceneItemGenre.ActionClip)]
public class ActionNpcBanter : ActionNpcBase
{
    /// <summary>
    /// Inline dialogue, used only when DialogKey is empty; Emotion is added to the node only when
    /// it is non-empty.
    /// </summary>
    public string Text = "";
    public string Emotion="";
    /// <summary>
    /// Takes priority over Text; if it is set but not found, the action logs an error and finishes
    /// at once.
    /// </summary>
    public string DialogKey;
    public UIDialog.DialogType dialogType;
    /// <summary>
    /// The NPC turns only if it is neither moving nor pathfinding when the banter starts;
    /// returnToOriginalFacing then turns it back in PostAction or OnDisable.
    /// </summary>
    public bool turnToFacePlayer;
    public bool playerTurnToFace;
    /// <summary>
    /// Looped clip played while the banter runs; it is applied only inside the turnToFacePlayer
    /// branch of DoBanter.
    /// </summary>
    public AnimationClip onBanterAnimation;
    public bool returnToOriginalFacing = true;
    /// <summary>
    /// Disables the NPC's collider for the action's duration; PostAction turns it back on.
    /// </summary>
    public bool IgnoreInteractions;

    private Collider npcCollider;
    public DialogOptions options;

    /// <summary>
    /// Panel opened by DoBanter; while it is non-null, ReadyToEnqueue returns false for
    /// non-communicator types.
    /// </summary>
    private UIBanterPanel panel;
    private AnimatorExtensions.AnimOverrideData preBanterAnimData;
    /// <summary>
    /// Snapshot of animator layer 0 taken before onBanterAnimation replaces it. preBanterDataSet
    /// records that a usable clip was captured, and PostAction clears it so the restore happens
    /// once.
    /// </summary>
    private AnimatorClipInfo[] preBanterClips;
    private AnimatorStateInfo preBanterStateInfo;
    private bool preBanterDataSet;
    /// <summary>
    /// Local euler angles captured just before the NPC turns toward the player.
    /// </summary>
    private Vector3 originalRotation;

    /// <summary>
    /// isFinished is set by the panel's OnHide or on a failed lookup; cogsworthyFinished is set by
    /// the communicator callback or on a failed lookup.
    /// </summary>
    private bool isFinished;
    private bool cogsworthyFinished;

    /// <summary>
    /// Also restores facing if the component is disabled during play; the null checks cover an NPC
    /// that was never resolved or that has no avatar or animator.
    /// </summary>
    private void OnDisable()
    {
        if (Application.isPlaying && turnToFacePlayer && returnToOriginalFacing && npc != null && npc.avatar != null &&
            npc.avatar.characterAnim != null)
            npc.RotateTo(originalRotation);
    }

    protected override void PreAction()
    {
        // Communicator dialogue skips the base lookup, so prop and npc are resolved only for
        // panel-based dialogue.
        switch (dialogType)
        {
            case UIDialog.DialogType.Communicator:
                break;
            default:
                base.PreAction();
                break;
        }

        if (IgnoreInteractions)
        {
            npcCollider = npc.GetComponent<Collider>();

            if (npcCollider != null)
                npcCollider.enabled = false;
        }
    }

    protected override void PostAction()
    {
        base.PostAction();

        switch (dialogType)
        {
            case UIDialog.DialogType.Communicator:
                break;
            default:
                // Restores only when this banter turned the NPC and the action object is still
                // active in the hierarchy.
                if (turnToFacePlayer && returnToOriginalFacing && gameObject.activeInHierarchy)
                {
                    npc.RotateTo(originalRotation);

                    if (preBanterDataSet)
                    {
                        preBanterDataSet = false;
                        // The name of the captured state picks the replay call: a state named
                        // "Looped Action" resumes as a looped animation, any other as a one-shot
                        // action, both with the same 2.2 blend as the banter clip.
                        if (preBanterClips.Length > 0)
                        {
                            Debug.Log("[NPC] Will come back to " + preBanterClips[0].clip.name);

                            if (preBanterStateInfo.IsName("Looped Action"))
                                npc.avatar.PlayLoopedActionAnimation(preBanterClips[0].clip, 2.2f);

                            else npc.avatar.PlayActionAnimation(preBanterClips[0].clip, 2.2f);
                        }
                    }
                }
                break;
        }

        // Turns back on the collider that PreAction disabled.
        if (IgnoreInteractions)
            if (npcCollider != null)
                npcCollider.enabled = true;
    }

    /// <summary>
    /// Communicator dialogue is always ready. Other types also wait until the NPC is not already in
    /// a dialog, and the last flag is true only for Background dialogue.
    /// </summary>
    public override bool IsReady
    {
        get
        {
            switch (dialogType)
            {
                case UIDialog.DialogType.Communicator:
                    return true;
                default:
                    return base.IsReady && !UIGamePanelManager.Instance.IsNpcInDialog(NpcPropKey,
                               true,
                               dialogType == UIDialog.DialogType.Background);
            }
        }
    }

    /// <summary>
    /// After this action has opened a panel, it refuses to be enqueued again; the communicator
    /// route is always accepted.
    /// </summary>
    public override bool ReadyToEnqueue
    {
        get
        {
            switch (dialogType)
            {
                case UIDialog.DialogType.Communicator:
                    return true;
                default:
                    return panel == null;
            }
        }
    }

    /// <summary>
    /// cogsworthyFinished is reset before each communicator run; DoBanter resets isFinished itself.
    /// </summary>
    protected override void DoActionImpl(InteractionContext context)
    {
        switch (dialogType)
        {
            case UIDialog.DialogType.Communicator:
                cogsworthyFinished = false;
                DoCommunicator();
                break;
            default:
                DoBanter();
                break;
        }
    }

    private void DoBanter()
	{
		isFinished = false;

		// Ends any dialog the NPC is already in, so the new banter replaces it instead of running
		// alongside it.
		if (UIGamePanelManager.Instance.IsNpcInDialog(NpcPropKey))
		{
			UIGamePanelManager.Instance.EndNPCDialog(NpcPropKey);
		}

		// Source priority: DialogKey, then inline Text, then the NPC's default dialogue looked up
		// by its prop key.
		ExecutionGraph graph = null;
		if (!string.IsNullOrEmpty(DialogKey))
		{
			graph = QuestSystem.QuestManager.Instance.GetDialogueByKey(DialogKey);
		}
		else if (!string.IsNullOrEmpty(Text))
		{
			// Inline text becomes a single Dialogue node; for example, Text "Hi" gives a text
			// element of " Hi ", because the template pads it with a space on each side.
			string dialogXML =  string.Format(@"<exg name='example1' >
					<node id='0' type='Dialogue'>
					<text> {0} </text>
					</node>
				</exg>"  ,Text);

			if(!string.IsNullOrEmpty(Emotion))
				dialogXML = string.Format(@"<exg name='example1' >
					<node id='0' type='Dialogue' emotion='{1}'>
					<text> {0} </text>
					</node>
				</exg>" ,Text, Emotion);


			XMLNode node = XMLNodeHandler.convert(dialogXML);
			graph = new ExecutionGraph();
			graph.FromXML(node);
		}

		else
		{
			graph = QuestSystem.QuestManager.Instance.GetNpcDialogue(NpcPropKey);
		}

		if (graph != null)
		{
			string text = graph.ToXML().ToString();
			// The panel is anchored at the NPC's SpeechPoint, or at its transform when that is
			// null; the panel's OnHide is what finishes the action.
			panel = UIGamePanelManager.Instance.BeginBanter(graph,
				npc.SpeechPoint ?? npc.transform,
				npc.avatar,
				dialogType,
				NpcPropKey,
				options);
			panel.OnHide = SetFinished;

			if (dialogType == UIDialog.DialogType.Background)
			{
				// Only Background dialogue is tracked, keyed by the prop key and the graph key.
				Log.TrackGA("NPCTalk:" + NpcPropKey + ":" + graph.graphKey);
			}
		}
		else if (!string.IsNullOrEmpty(DialogKey))
		{
			// When nothing can be shown, the action finishes at once, so it does not wait on a
			// panel that was never opened.
			Debug.LogError("Dialog [" + DialogKey + "] not found");
			isFinished = true;
		}
		else
		{
			Debug.LogError("You need to specify either a DialogKey or Text");
			isFinished = true;
		}

		// While the NPC moves or pathfinds, the turn, the facing capture and the banter animation
		// are all skipped.
		if (!npc.IsMoving && !npc.IsPathFinding && turnToFacePlayer)
		{
			originalRotation = npc.transform.localEulerAngles;
			npc.RotateToFace(ExplorableRoomLogic.instance.localPlayer.transform);

			if (onBanterAnimation != null)
			{
				// Captures layer 0's current state and clips before the looped banter clip
				// overrides them, so PostAction can resume them.
				preBanterStateInfo = npc.avatar.characterAnim.animator.GetCurrentAnimatorStateInfo(0);
				preBanterClips = npc.avatar.characterAnim.animator.GetCurrentAnimatorClipInfo(0);
                if(preBanterClips.Length > 0 && preBanterClips[0].clip != null)
                {
                    Debug.Log("[NPC] Pre-banter anim data: " + preBanterClips[0].clip.name);
                    preBanterDataSet = true;
                }

				npc.avatar.PlayLoopedActionAnimation(onBanterAnimation, 2.2f);
			}
		}

		// The player turns whatever the NPC settings are, and this action does not turn the player
		// back.
		if (playerTurnToFace)
		{
			ExplorableRoomLogic.instance.localPlayer.RotateToFace(npc.transform);
		}
	}

    /// <summary>
    /// Uses the same source priority as DoBanter, but sends the graph to the HUD communicator,
    /// whose completion delegate sets cogsworthyFinished.
    /// </summary>
    private void DoCommunicator()
    {
        ExecutionGraph graph = null;
        if (!string.IsNullOrEmpty(DialogKey))
            graph = QuestSystem.QuestManager.Instance.GetDialogueByKey(DialogKey);

        else if (!string.IsNullOrEmpty(Text))
        {
			string dialogXML =  string.Format(@"<exg name='example1' >
					<node id='0' type='Dialogue'>
					<text> {0} </text>
					</node>
				</exg>", Text);
			if(!string.IsNullOrEmpty(Emotion))
				{
					dialogXML = string.Format(@"<exg name='example1' >
					<node id='0' type='Dialogue' emotion='{1}'>
					<text> {0} </text>
					</node>
				</exg>", Text, Emotion);
				}

			XMLNode node = XMLNodeHandler.convert(dialogXML);

            graph = new ExecutionGraph();
            graph.FromXML(node);
        }

        else
            graph = QuestSystem.QuestManager.Instance.GetNpcDialogue(NpcPropKey);

        if(graph != null)
        {
            var xmlStr = graph.ToXML().ToString();
            UIGamePanelManager.Instance.TheHUD.UICommunicator.SaySomething(
                NpcPropKey,
                graph,
                delegate
                {
                    cogsworthyFinished = true;
                }
            );
        }
        else
        {
            cogsworthyFinished = true;
            if(!string.IsNullOrEmpty(DialogKey))
                Debug.LogError("Dialog [" + DialogKey + "] not found");

            else
                Debug.LogError("You need to specify either a DialogKey or Text");
        }
    }

    /// <summary>
    /// Lerps the model's local yaw toward the player, adding 6 × deltaTime to t each frame; at 60
    /// fps t rises by 0.1 a frame, so the turn takes about 11 frames unless isFinished stops it
    /// early.
    /// </summary>
    private IEnumerator RotateToPlayer()
    {
        if (npc.avatar != null && npc.avatar.characterAnim != null)
        {
            var npcTrans = npc.avatar.characterAnim.transform;
            var current = npcTrans.localEulerAngles;
            originalRotation = current;

            npcTrans.LookAt(ExplorableRoomLogic.instance.localPlayer.transform, Vector3.up);
            
            var target = npcTrans.localEulerAngles.y;
            var t = 0f;

            while (t <= 1.0f)
            {
                npcTrans.localRotation = Quaternion.Euler(new Vector3(0, Mathf.LerpAngle(current.y, target, t), 0));
                t += Time.deltaTime * 6.0f;
                yield return 0;

                if (isFinished)
                    yield break;
            }

            npcTrans.localRotation = Quaternion.Euler(new Vector3(0, target, 0));
        }
    }

    private IEnumerator ResetRotation()
    {
        if (npc.avatar != null && npc.avatar.characterAnim != null)
        {
            var npcTrans = npc.avatar.characterAnim.transform;
            var current = npcTrans.localEulerAngles;
            var target = originalRotation.y;
            var t = 0f;

            while (t <= 1.0f)
            {
                npcTrans.localRotation = Quaternion.Euler(new Vector3(0, Mathf.LerpAngle(current.y, target, t), 0));
                t += Time.deltaTime * 6.0f;
                yield return 0;

                if (!isFinished)
                    yield break;
            }

            npcTrans.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Assigned as the banter panel's OnHide in DoBanter.
    /// </summary>
    public void SetFinished()
    {
        isFinished = true;
    }

    public override bool IsFinished
    {
        get
        {
            switch (dialogType)
            {
                case UIDialog.DialogType.Communicator:
                    return cogsworthyFinished;
                default:
                    return isFinished;
            }
        }
    }

}
