/*
 * Chat input panel that is reused rather than destroyed, follows the local player on screen, and
 * reports a "chatting" user variable to the server. TryOpenChat decides from the HUD mode, chat
 * settings, modals and permissions whether to open the panel through UIChatBox or show a refusal
 * notice. Show and Hide work as a pair: Show wires the input's change and submit delegates and
 * sets chatting to true. Hide removes those delegates, sets chatting to false and deactivates the
 * object. Update watches the keyboard and closes the panel when pathfinding or battle state rules
 * out chat.
 */
using UnityEngine;

public class UIChatPanel : UIGamePanel
{
    public UIInput chatInput;
    public UILabel characterCounter;
    public DrawWorldToGUI snap;

    private int MAX_CHAR_COUNT = 100;
    private LocalPlayer player;

    private bool closing;
    private int shownFrame;

    private void Awake() {
        chatInput.label.pivot = UIWidget.Pivot.Left;
        chatInput.isSelected = true;
        chatInput.value = "";

        // Kept alive between uses so Show can reopen the same instance.
        destroyOnHide = false;
    }

    private void Start() {
        // snap chat box to below player
        if (ExplorableRoomLogic.instance != null && ExplorableRoomLogic.instance.localPlayer != null) {
            player = ExplorableRoomLogic.instance.localPlayer;

            if (snap != null) {
                snap.WorldTarget = player.transform;
                snap.SetNGUITransfromFromWorldPoint();
            }
        }

        // In a battle room, the battle player's transform replaces any explorable target set
        // above.
        if (Battle.BattleRoomLogic.IsCreated) {
            Transform target = Battle.BattleRoomLogic.Instance.GetPlayerTransform();
            if (target != null && snap != null) {
                snap.WorldTarget = target;
                snap.SetNGUITransfromFromWorldPoint();
            }
        }
    }

    private void Update() {
        // Skips the frame Show ran on, so a key released on that frame cannot submit or close the
        // panel at once, and skips everything once Hide has started.
        if (closing || Time.frameCount == shownFrame) { return; }
        
        // Starting to pathfind closes the panel only when nothing has been typed; whitespace
        // counts as empty.
        if (player != null && player.IsPathFinding && chatInput.value.Trim() == "")
        {
            Hide();
        }

        if (Battle.BattleRoomLogic.IsCreated && !Battle.BattleRoomLogic.Instance.CanOpenChat())
        {
            Hide();
        }

        // Submit raises onSubmit, which runs OnSubmit while Show's delegate is registered; the
        // value is cleared again afterwards.
        if (Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Return)) {
            chatInput.Submit();
            chatInput.value = "";
        } else if (Input.GetKeyDown(KeyCode.Escape)) {
            chatInput.value = "";
            Hide();
        }
    }

    /// <summary>
    /// Sends only non-blank text outside a scene transition, but hides the panel either way, so
    /// pressing Enter on an empty box just closes it.
    /// </summary>
    private void OnSubmit() {
        if (chatInput.value.Trim() != "" && !Transition.TransitionManager.IsTransitioning) {
            string newChatMessage = chatInput.value.Trim();

            UIChatBox.instance.SubmitChatCommand(newChatMessage);

            chatInput.value = "";
            OnInputChange();
        }

        Hide();
    }

    /// <summary>
    /// Shows the count as length over the limit: for example, 85 typed characters give "85/100" in
    /// red, because the colour turns red from 80 characters.
    /// </summary>
    public void OnInputChange() {
        characterCounter.text = "/" + MAX_CHAR_COUNT;
        characterCounter.text = chatInput.value.Length + characterCounter.text;

        if (chatInput.text.Length < 80) {
            characterCounter.color = Color.green;
        } else {
            characterCounter.color = Color.red;
        }
    }

    void OnDestroy() {
        // Hide has already sent chatting false, so this only runs for a panel destroyed while
        // open, and not when GameCore is gone.
        if (closing) { return; }

        if (!GameCore.IsCreated) { return; }

        UpdateIsChattingStatus(false);
    }

    public override void Show() {
        closing = false;
        shownFrame = Time.frameCount;
        base.Show();
        chatInput.isSelected = true;
        chatInput.value = "";
        // Added here and removed in Hide, so the handlers are live only while the panel is shown.
        EventDelegate.Add(chatInput.onChange, OnInputChange);
        EventDelegate.Add(chatInput.onSubmit, OnSubmit);

        UpdateIsChattingStatus(true);

        // Refills the box with the last submitted message once, then clears the flag.
        if (UIChatBox.RedoLastMessage) {
            chatInput.value = UIChatBox.LastSubmittedChatMessage;
            UIChatBox.RedoLastMessage = false;
        }
    }

    public override void Hide() {
        closing = true;
        base.Hide();
        EventDelegate.Remove(chatInput.onChange, OnInputChange);
        EventDelegate.Remove(chatInput.onSubmit, OnSubmit);

        UpdateIsChattingStatus(false);

        // Deactivating stops Update until the object is active again.
        gameObject.SetActive(false);
    }

    public static UIChatPanel TryOpenChat(bool usingReturnKey, bool startingWithSlash = false) {
        UIChatPanel chatPanel = null;

        bool canChat = false;
        // HUD modes other than Explorable and Battle leave canChat false, so no panel opens.
        if (UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Explorable)
        {
            LocalPlayer localPlayer = ExplorableRoomLogic.instance.localPlayer;
            canChat = !localPlayer.IsLocked && !localPlayer.IsPathFinding;
        }
        else if (UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Battle)
        { 
            canChat = Battle.BattleRoomLogic.IsCreated && Battle.BattleRoomLogic.Instance.CanOpenChat();
        }

        // we can only input text if we are not locked
        if (GameCore.Instance.ChatEnabled && canChat) {
            // With a modal up nothing opens; a notification, or the chat input when not opened by
            // Return, is hidden instead.
            if (!UIGamePanelManager.Instance.IsModalShowing()) {
                if (PermissionManager.Instance.CanChat()) {
                    
                    // Only the first banter panel marked as the player's own is hidden.
                    UIBanterPanel[] banterPanels = UIGamePanelManager.Instance.GetComponentsInChildren<UIBanterPanel>();
                    if (banterPanels != null)
                    {
                        for (int i = 0; i < banterPanels.Length; i++)
                        {
                            if (banterPanels[i].belongsToSelf)
                            {
                                banterPanels[i].Hide();
                                break;
                            }
                        }
                    }

                    chatPanel = UIChatBox.instance.ShowChatInput();

                } else {
                    // Muted players see the moderator notice, otherwise verified players see the
                    // parent notice, and anyone else sees the unverified notice.
                    var message = AetherlightMessage.NoChatUnverified;
                    if (GameCore.Instance.IsMuted()) {
                        message = AetherlightMessage.NoChatByModerator;
                    } else if (GameCore.Instance.IsVerified()) {
                        message = AetherlightMessage.NoChatByParent;
                    }

                    UIGamePanelManager.Instance.Show<GenericNotificationPanel>(true).Populate(message);
                }
            } else if ((UIGamePanelManager.Instance.IsPanelShowing<GenericNotificationPanel>()) || (UIGamePanelManager.Instance.IsPanelShowing<UIChatInput>() && !usingReturnKey)) {
                UIGamePanelManager.Instance.HideModal();
            }
        }

        // Null unless the chat input was actually shown.
        return chatPanel;
    }

    private static void UpdateIsChattingStatus(bool isChatting) {
        GameCore.Instance.SendUserVariableUpdate("chatting", isChatting, Sfs2X.Entities.Variables.VariableType.BOOL);
    }
}
