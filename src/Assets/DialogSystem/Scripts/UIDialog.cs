/*
 * Runs one conversation over an ExecutionGraph and shows it as speech bubbles and choice buttons.
 * SetUp or SetUpForCommunicator sets how the dialog is dismissed, whether it advances by itself
 * and what the HUD shows, then Begin fetches the first node and passes it to Next(InputNode). That
 * method sends conversation nodes to SetConversationNode, which builds the bubble through
 * SetPhrase and CreatePhrase and lays out buttons through SetChoices; give-item nodes go to
 * OnGiveItem or to an item panel whose closing resumes the graph. A player choice takes two calls
 * of Next(int, bool): the first shows the chosen line and records its index in playersResponce,
 * and the next call advances the graph along that index. When the graph returns no node, EndDialog
 * runs OnDialogEnd, and Hide restores the HUD, camera zoom and player lock.
 */
using BeldaRel;
using QuestSystem;
using UnityEngine;

public class UIDialog : MonoBehaviour
{
    /// <summary>
    /// When true, SetPhrase activates the full-screen collider so a tap anywhere advances. SetUp
    /// overwrites this for each dialog type.
    /// </summary>
    public bool fullScreenDismiss = true;
    /// <summary>
    /// Default bubble, used when a node has no emotion or its emotion matches no entry in
    /// extraPhraseTypes.
    /// </summary>
    public UIPhrase PhraseIn;
    public GameObject ChoicePrefab;
    public UIChoice fullscreenCollider;
    public UIChoices choices;
    /// <summary>
    /// The UIChoice found under the bubble now in use. CreatePhrase refreshes it last, so
    /// SetChoices always sees the button of the bubble just shown.
    /// </summary>
    UIChoice phraseNextButton;

    /// <summary>
    /// Pairs an emotion id with the bubble used for it. GetPhraseType matches the id without regard
    /// to case.
    /// </summary>
    [System.Serializable]
    public struct PhraseType
    {
        public string id;
        public UIPhrase phrase;
    }
    public Color playerColor;
    public Color npcColor;
    public PhraseType[] extraPhraseTypes;
    /// <summary>
    /// -1 means no player choice is pending. The first pass of Next(int, bool) sets it, and
    /// SetConversationNode resets it for each new node.
    /// </summary>
    private int playersResponce = -1;

    /// <summary>
    /// Local position given to the bubble in communicator mode when it has no speaker transform to
    /// follow.
    /// </summary>
    private Vector3 dialogPositionOverride = Vector3.zero;
    /// <summary>
    /// Bubbles that have already received options.extraWorldOffset. HashSet.Add returns false for a
    /// bubble seen before, so reusing a bubble never stacks the offset. An offset of (0,1,0) is
    /// added once even if the bubble shows five lines.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<UIPhrase> offsetPhrases = new System.Collections.Generic.HashSet<UIPhrase>();

    public enum DialogType
    {
        Foreground,
        Background,
        Communicator
    }
    private DialogType currentType;

    ExecutionGraph dialog;
    Transform actor;
    VisualAvatar actorAvatar;
    LocalPlayer localPlayer;
    UICommunicator communicator;
    DialogOptions options;

    /// <summary>
    /// Seconds after each conversation node before Next() is invoked on its own. 0 turns automatic
    /// advance off.
    /// </summary>
    float autoCompleteTime;
    const float AUTO_DISMISS_TIME = 4f;
    /// <summary>
    /// Set for Foreground and communicator dialogs. Begin locks the player when it is set, and Hide
    /// unlocks only in that case.
    /// </summary>
    bool locked;

    /// <summary>
    /// True when no bubble is assigned. Otherwise it passes on the bubble's answer, which is true
    /// once its label has no typewriter effect.
    /// </summary>
    public bool IsReady
    {
        get
        {
            if (!phrase)
            {
                return true;
            }
            return phrase.IsReady;
        }
    }
    public UIPhrase phrase { get; private set; }
    public ConversationNode node { get; private set; }
    public ConversationNode previousNode { get; private set; }

    public bool WillAutoComplete
    {
        get
        {
            return autoCompleteTime > 0f;
        }
    }

    public delegate void ItemCallback(Item.UserItem item);
    public ItemCallback OnGiveItem { get; set; }

    public delegate void Callback();
    public Callback OnDialogEnd { get; set; }

    public delegate void OnNextNodeDelegate(InputNode node);
    /// <summary>
    /// Starts with an empty handler, so the event can be raised without a null check.
    /// </summary>
    public event OnNextNodeDelegate OnNextNode = new OnNextNodeDelegate(delegate { });
    public delegate void OnPlayerChoiceDelegate();
    public event OnPlayerChoiceDelegate OnPlayerChoice = new OnPlayerChoiceDelegate(delegate { });

    /// <summary>
    /// Sets a bubble before any node is shown, so IsReady and Begin's phrase.GetComponent have an
    /// object to use.
    /// </summary>
    void Awake()
    {
        phrase = PhraseIn;
    }

    /// <summary>
    /// Foreground locks the player, hides the HUD, needs a tap to dismiss and turns auto-advance
    /// off. Other types advance after AUTO_DISMISS_TIME. A positive options.autoCompleteTime
    /// replaces either setting: a Background dialog with 2 advances after 2 seconds, and with 0 it
    /// keeps 4. alwaysAllowFullScreenDismiss forces tap-to-dismiss for every type.
    /// </summary>
    public void SetUp(DialogType type, ExecutionGraph graph, Transform actor, VisualAvatar avatar, DialogOptions options, bool alwaysAllowFullScreenDismiss = false, bool isPlayerChatDialog = false)
    {
        this.currentType = type;

        this.actor = actor;
        this.actorAvatar = avatar;


        // Player chat bubbles are drawn at half size in x and y. All others use full scale.
        if (isPlayerChatDialog)
        {
            transform.localScale = new Vector3(0.5f, 0.5f, 1);
        }
        else
        {
            transform.localScale = new Vector3(1, 1, 1);
        }


        // Resets the zoom while the dialog is open. Hide turns usingZoom back on.
        if (ExplorableRoomLogic.instance)
        {
            ExplorableRoomLogic.instance.playerCamera.zoomLevel = 0;
            ExplorableRoomLogic.instance.playerCamera.usingZoom = false;
        }
        if (currentType == DialogType.Foreground)
        {
            locked = true;
            UIGamePanelManager.Instance.HideHUD();
            fullScreenDismiss = true;
            autoCompleteTime = 0f;
        }
        else
        {
            fullScreenDismiss = false;
            autoCompleteTime = AUTO_DISMISS_TIME;
        }
        if (alwaysAllowFullScreenDismiss)
        {
            fullScreenDismiss = true;
        }
        if (options != null)
        {
            if (options.autoCompleteTime > 0)
            {
                autoCompleteTime = options.autoCompleteTime;
            }
            this.options = options;
        }
        Begin(graph);
    }
    /// <summary>
    /// Communicator variant. It hides the menu items, menu button and inventory bar, always locks
    /// the player and needs a tap to dismiss. It leaves autoCompleteTime as it was. Bubbles with no
    /// speaker are placed at communicatorDialogPos.
    /// </summary>
    public void SetUpForCommunicator(ExecutionGraph graph, UICommunicator communicator, Vector3 communicatorDialogPos)
    {
        this.communicator = communicator;
        this.currentType = DialogType.Communicator;
        if (ExplorableRoomLogic.instance)
        {
            ExplorableRoomLogic.instance.playerCamera.zoomLevel = 0;
            ExplorableRoomLogic.instance.playerCamera.usingZoom = false;
        }
        UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.MenuItems);
        UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.MenuButton);
        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(true);
        locked = true;
        fullScreenDismiss = true;
        this.dialogPositionOverride = communicatorDialogPos;
        Begin(graph);
    }

    /// <summary>
    /// Needs currentType, locked and options set by the setup methods first. The first node is
    /// shown before the intro animations start.
    /// </summary>
    void Begin(ExecutionGraph dialog)
    {
        if (locked)
        {
            ExplorableRoomLogic.instance.SetPlayerLock(true);
        }
        this.dialog = dialog;
        if (ExplorableRoomLogic.instance)
        {
            localPlayer = ExplorableRoomLogic.instance.localPlayer;
        }

        Next(dialog.NextInputNode(true));

        Animation anm = GetComponent<Animation>();
        if (anm != null)
        {
            StartCoroutine(waitABitanimate(anm));
        }

        // phrase is now the bubble chosen for the first node, which may be an emotion bubble
        // rather than PhraseIn.
        Animation phraseAnimation = phrase.GetComponent<Animation>();
        if (phraseAnimation != null)
        {
            phraseAnimation.enabled = true;
            StartCoroutine(waitABitanimate(phraseAnimation));
        }

        if (phrase != null && phraseAnimation != null)
        {
            // The bubble's intro animation plays only when the options ask for tweenUp.
            if (options != null)
            {
                if (options.tweenUp)
                {
                    phraseAnimation.Play();
                }
            }
        }
    }

    

    /// <summary>
    /// Yields one frame at a time and enables the Animation again on each frame. This lasts about
    /// one second of game time, around 60 frames at 60 fps.
    /// </summary>
    public static System.Collections.IEnumerator waitABitanimate(Animation anm)
    {
        float anmtime = 1f;
        while (anmtime > 0)
        {
            yield return 1;

            anm.enabled = true;
            anmtime -= Time.deltaTime;
        }
    }



    /// <summary>
    /// first=true clears node so that previousNode becomes null. That makes CreatePhrase choose the
    /// bubble again, even when the emotion has not changed.
    /// </summary>
    public void SetConversationNode(ConversationNode node, bool first = false)
    {
        if (first)
        {
            this.node = null;
        }

        previousNode = this.node;
        this.node = node;
        if (autoCompleteTime > 0)
        {
            // Invokes the parameterless Next(). It cancels any pending invoke, so a tap before the
            // timer runs out prevents a second advance.
            Invoke("Next", autoCompleteTime);
        }
        // Lines use playerColor when the options mark a player chat, otherwise npcColor.
        SetPhrase(node.conversationText, node.emotion, actor, actorAvatar, options != null && options.isPlayerChat ? playerColor : npcColor);
        
        
        if (currentType == DialogType.Communicator)
            communicator.ShowNpc();

        SetChoices();

        playersResponce = -1;
    }

    /// <summary>
    /// True when the current node has no outputs or its single output leads to an End node. Two or
    /// more outputs always give false.
    /// </summary>
    public bool NextNodeIsEnd()
    {
        if (dialog.CurrNode.outputs.Count > 0)
        {
            if (dialog.CurrNode.outputs.Count > 1)
            {
                return false;
            }
            else
            {
                if (dialog.GetNode(dialog.CurrNode.outputs[0].targetNodeId).type == ExecutionNode.Type.End)
                {
                    return true;
                }
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Entry point for taps and the auto-advance timer. It cancels the timer first so one line
    /// cannot advance twice, then follows choice 0.
    /// </summary>
    public void Next()
    {
        if (IsInvoking("Next"))
        {
            CancelInvoke("Next");
        }

        Next(0);
    }


    /// <summary>
    /// A player click on a node that has choices does not advance the graph. It shows the chosen
    /// line and records its index. The following call, usually Next() from a tap, then advances
    /// along that recorded index.
    /// </summary>
    public void Next(int choice, bool playerChoice = false)
    {
        if (choices != null && node.choices != null && node.choices.Count > 0)
        {
            if (playerChoice && playersResponce < 0)
            {
                string verbalResponse = node.choices[choice];
                // choicesText overrides the button label when it has an entry at this index. With
                // choices ["A","B"] and choicesText ["Yes please"], choice 0 shows "Yes please"
                // and choice 1 shows "B".
                if (node.choicesText != null && node.choicesText.Count > choice)
                    verbalResponse = node.choicesText[choice];

                if (currentType != DialogType.Communicator)
                {
                    SetPhrase(verbalResponse, "",
                          (localPlayer ? (localPlayer.SpeechPoint != null ? localPlayer.SpeechPoint : localPlayer.transform) : null),
                      localPlayer ? localPlayer.avatar : null, playerColor);
                }
                else // (currentType == DialogType.Communicator)
                {
                    communicator.ShowPlayer();
                    SetPhrase(verbalResponse, "", null, null, playerColor);
                }

                // Hides all three buttons while the player's line is displayed.
                for (int i = 0; i < 3; i++)
                {
                    choices.Choices[i].gameObject.SetActive(false);
                }

                playersResponce = choice;
                CheckAndHideInventoryBar();
                OnPlayerChoice();
                return;
            }
        }
        if ((dialog == null))
        {
            EndDialog();
            return;
        }

        // A pending player response takes priority over the argument. After the player picks
        // option 2, a later Next(0) still passes 2 to the graph.
        InputNode nextNode = dialog.NextInputNode(playersResponce > -1 ? playersResponce : choice);
        Next(nextNode);
    }

    /// <summary>
    /// Unknown node types are skipped by advancing with choice 0 again. A null node ends the
    /// dialog. OnNextNode is raised after every dispatch, with null included.
    /// </summary>
    void Next(InputNode nextNode)
    {
        if (nextNode != null)
        {
            if (nextNode is ConversationNode)
            {
                SetConversationNode(nextNode as ConversationNode);
                CheckAndHideInventoryBar();
            }
            else if (nextNode is GiveItemNode)
            {
                GiveItemNode node = nextNode as GiveItemNode;
                Item.UserItem userItem = new Item.UserItem(node.ItemKey, node.Amount);

                // When no OnGiveItem handler is set, the bubble and buttons are hidden and an item
                // panel opens. Closing that panel calls OnItemPanelHide, which continues the
                // graph.
                if (OnGiveItem != null)
                {
                    OnGiveItem(userItem);
                }
                else
                {
                    Destroy();
                    UIItemGetPanel panel = UIGamePanelManager.Instance.Show<UIItemGetPanel>();
                    panel.Populate(userItem, false, false, false, false);
                    panel.OnHide = OnItemPanelHide;
                }
            }
            else
            {
                Next(0);
            }
        }
        else
        {
            EndDialog();
        }

        OnNextNode(nextNode);
    }

    protected void OnItemPanelHide()
    {
        Next(0);
    }

    /// <summary>
    /// The full-screen collider is shown or hidden again for each line, and its wait time restarts.
    /// </summary>
    void SetPhrase(string text, string emotion, Transform actorTransform, VisualAvatar avatar, Color color)
    {
        if (fullscreenCollider)
        {
            fullscreenCollider.gameObject.SetActive(fullScreenDismiss);
            fullscreenCollider.SetWaitTime();
        }

        // Text made only of space characters hides the bubble and skips the rest. Trim(' ')
        // removes spaces only, so a line of tabs still counts as text.
        if (string.IsNullOrEmpty(text.Trim(' ')))
        {
            phrase.gameObject.SetActive(false);
            return;
        }
        else
        {
            phrase.gameObject.SetActive(true);
        }

        CreatePhrase(actorTransform, avatar, emotion);
        phrase.SetPhrase(text, avatar != null ? avatar.transform : null, color);

        // In communicator mode with no speaker transform, the bubble stops following any world
        // target. It sits at the override position with its tail at the default spot.
        if (currentType == DialogType.Communicator)
        {
            if (actorTransform == null)
            {
                phrase.Snap.WorldTarget = null;
                phrase.transform.localPosition = dialogPositionOverride;
                phrase.ResetTailPosition();
            }
        }
    }

    /// <summary>
    /// With zero or one choice, a single "next" control is shown: the bubble's own button if it has
    /// one, otherwise the full-screen collider when tap-to-dismiss is on. With more choices,
    /// buttons are filled in order and anchored to the local player.
    /// </summary>
    void SetChoices()
    {
        if (choices == null)
            return;

        for (int i = 0; i < 3; i++)
        {
            choices.Choices[i].gameObject.SetActive(false);
        }

        if (node.choices == null || node.choices.Count <= 1)
        {
            if (phraseNextButton)
            {
                phraseNextButton.gameObject.SetActive(true);
                phraseNextButton.SetWaitTime();
            }
            else if (fullScreenDismiss && fullscreenCollider != null)
            {
                fullscreenCollider.gameObject.SetActive(true);
                fullscreenCollider.SetWaitTime();
            }
            return;
        }

        // Reaching this point means two or more choices, so a tap on the bubble must not advance.
        // The bubble button and collider are hidden.
        if (phraseNextButton)
        {
            if (node.choices.Count > 1)
            {
                phraseNextButton.gameObject.SetActive(false);
                if (fullScreenDismiss && fullscreenCollider != null)
                {
                    fullscreenCollider.gameObject.SetActive(false);
                }
            }
            else
            {
                phraseNextButton.gameObject.SetActive(true);
                phraseNextButton.SetWaitTime();
            }
        }
                

        // Stops at the number of buttons available. Five choices with three buttons shows only the
        // first three.
        for (int i = 0; i < node.choices.Count; i++)
        {
            if (i >= choices.Choices.Count)
                break;
            choices.Choices[i].gameObject.SetActive(true);
            CreateChoice(i, node.choices[i]);
        }
        if (ExplorableRoomLogic.instance != null && localPlayer != null && choices.snap != null)
        {
            choices.snap.WorldTarget = localPlayer.transform;
            choices.snap.SetNGUITransfromFromWorldPoint();
        }
    }

    /// <summary>
    /// Each button gets its index and this dialog, so a click can report which choice was made.
    /// </summary>
    void CreateChoice(int id, string choice)
    {
        UIChoice c = choices.Choices[id];
        c.SetID(id);
        c.dialog = this;
        c.SetLabel(choice);
    }

    /// <summary>
    /// The bubble changes only for the first node or when the emotion differs from the previous
    /// node. A repeated emotion keeps the current bubble and does not replay the avatar animation.
    /// </summary>
    void CreatePhrase(Transform actorTransform, VisualAvatar avatar, string emotion)
    {
        if (previousNode == null)
        {
            if (string.IsNullOrEmpty(emotion))
            {
                phrase = PhraseIn;
            }
            else
            {
                phrase = GetPhraseType(emotion);
                if (avatar)
                {
                    avatar.PlayAnimation(emotion);
                }
            }
        }
        else if (previousNode.emotion != emotion)
        {
            if (string.IsNullOrEmpty(emotion))
            {
                phrase = PhraseIn;
            }
            else
            {
                phrase = GetPhraseType(emotion);
                if (avatar)
                {
                    avatar.PlayAnimation(emotion);
                }
            }
        }

        if (phrase.Snap)
        {
            if (options != null)
            {
                // Options apply their extra world offset once per bubble and set whether the
                // bubble may leave the screen. A speaker transform, when given, becomes the
                // bubble's anchor and moves it there at once.
                if (offsetPhrases.Add(phrase))
                    phrase.Snap.WorldOffset += options.extraWorldOffset;
                phrase.Snap.allowOffScreen = options.allowOffScreen;
            }
            if (actorTransform)
            {
                phrase.Snap.WorldTarget = actorTransform;
                phrase.Snap.SetNGUITransfromFromWorldPoint();
            }
        }

        if (phraseNextButton != null)
        {
            phraseNextButton.gameObject.SetActive(true);
            phraseNextButton.SetWaitTime();
        }

        // Only the chosen bubble stays active. PhraseIn and every extra bubble are switched off
        // unless selected.
        PhraseIn.gameObject.SetActive(phrase == PhraseIn);
        if (extraPhraseTypes != null)
        {
            for (int i = 0; i < extraPhraseTypes.Length; i++)
            {
                extraPhraseTypes[i].phrase.gameObject.SetActive(phrase == extraPhraseTypes[i].phrase);
            }
        }


        // Runs after the bubble has been activated, because GetComponentInChildren skips inactive
        // objects by default.
        phraseNextButton = phrase.GetComponentInChildren<UIChoice>();
    }

    /// <summary>
    /// The first id that matches without regard to case wins, so "Happy" finds id "happy". An
    /// unknown emotion falls back to PhraseIn.
    /// </summary>
    UIPhrase GetPhraseType(string type)
    {
        if (extraPhraseTypes != null)
        {
            for (int i = 0; i < extraPhraseTypes.Length; i++)
            {
                if (extraPhraseTypes[i].id.ToLower() == type.ToLower())
                {
                    return extraPhraseTypes[i].phrase;
                }
            }
        }
        return PhraseIn;
    }

    /// <summary>
    /// Only Foreground dialogs hide the inventory bar, and only while the HUD is showing.
    /// </summary>
    void CheckAndHideInventoryBar()
    {
        if (currentType == DialogType.Foreground)
        {
            if (UIGamePanelManager.Instance.TheHUD && UIGamePanelManager.Instance.TheHUD.IsShowing)
            {
                UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.InventoryBar);
            }
        }
    }

    /// <summary>
    /// The callback is cleared after it runs, so later calls do nothing until a new one is
    /// assigned.
    /// </summary>
    void EndDialog()
    {
        if (OnDialogEnd != null)
        {
            OnDialogEnd();
        }

        OnDialogEnd = null;
    }

    /// <summary>
    /// The HUD is shown again only for Foreground dialogs. The bubble's animation reverses only
    /// when tweenDown is set.
    /// </summary>
    public void Hide()
    {
        if (currentType == DialogType.Foreground)
        {
            UIGamePanelManager.Instance.ShowHUD();
        }
        if (ExplorableRoomLogic.instance)
        {
            ExplorableRoomLogic.instance.playerCamera.usingZoom = true;
        }
        if (phrase != null && phrase.GetComponent<Animation>() != null)
        {
            if (options != null)
            {
                if (options.tweenDown)
                {
                    phrase.GetComponent<Animation>().Reverse();
                }
            }
        }

        if (locked)
        {
            ExplorableRoomLogic.instance.SetPlayerLock(false);
        }
    }

    /// <summary>
    /// Deactivates the bubble and every active choice button. The component and its GameObject
    /// remain.
    /// </summary>
    public void Destroy()
    {
        phrase.gameObject.SetActive(false);
        foreach (UIChoice c in choices.GetComponentsInChildren<UIChoice>())
        {
            c.gameObject.SetActive(false);
        }
    }
}
