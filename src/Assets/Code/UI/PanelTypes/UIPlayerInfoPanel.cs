/*
 * Handles the panel for another player in the room. ClickEvent records the selected SmartFox user,
 * and the Animator triggers Main, Mute and Report switch between the main view and its dialogs.
 * Mute and report each send an extension request, and a MUTE_USER response re-reads the local
 * user's mute variable to pick the notification shown. ShowNotification fades the notification in,
 * moves it out from under this panel and hides the panel. On Start the child info buttons are
 * fanned out with paired, opposite spin speeds.
 */
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using SFSClasses;
using UIConstructs;
using UnityEngine;

public class UIPlayerInfoPanel : UIGamePanel
{
    /// <summary>
    /// Selects the title and description text in ShowNotification.
    /// </summary>
    private enum NotificationType
    {
        PlayerMuted,
        PlayerUnmuted,
        PlayerReported
    }

    /// <summary>
    /// The server user name, used in requests and the mute lookup; selectedPlayerIngameName only
    /// appears in labels.
    /// </summary>
    public string selectedPlayerUserName = "";
    public string selectedPlayerIngameName = "";
    public string stringReportText = "";
    public string stringReportReason = "";

    // Fields
    public Animator infoPanelStateController;
    public RemotePlayer remotePlayer;

    public UIPopupList popupListReasonForReport;
    public UILabel reportTextCharactherCountLabel;
    public UIInput reportText;

    public UILabel notificationTitleLabel;
    public UILabel notifcationDescriptionText;

    public UILabel muteDialogPlayerName;
    public UILabel reportDialogPlayerName;

    public UISprite MuteButtonIcon;
    public UISprite PanelBacking;

    public Transform notificationEventTransform;
    public TweenAlpha alphaBackground;
    public TweenAlpha alphaInner;
    public TweenAlpha alphaTitle;
    public TweenAlpha alphaDescription;
    public TweenAlpha alphaUnderline;

    public List<PlayerInfoButtonController> Buttonset = new List<PlayerInfoButtonController>();

    public Transform buttonSetTransformPosition;

    private void Start()
    {
        // Rebuilt from the children of buttonSetTransformPosition in hierarchy order, replacing
        // any list set in the Inspector.
        Buttonset = new List<PlayerInfoButtonController>();

        foreach (PlayerInfoButtonController thisController in buttonSetTransformPosition.GetComponentsInChildren<PlayerInfoButtonController>())
        {
            Buttonset.Add(thisController);
        }

        BuildOutButtonSet();
    }

    /// <summary>
    /// Spin speed grows with index. For 4 buttons timeRatio is 0.25, so buttons 0/1 get ±0.3 and
    /// 2/3 get ±0.8. For 3 buttons, button 0 gets 0 and buttons 1/2 get ±(1/3 + 0.3) ≈ ±0.63.
    /// </summary>
    private void BuildOutButtonSet()
    {
        int buttonCount = Buttonset.Count;

        float timeRatio = 1f/buttonCount;
        bool isSystemEven = true;

        if (buttonCount % 2 != 0)
        {
            isSystemEven = false;
        }

        int i = 0;
        while (i < buttonCount)
        {
            float targetZRotation = 0;

            if (!isSystemEven && i == 0)
            {
                Buttonset[i].Setup(targetZRotation);

                i++;
            }
            else
            {
                targetZRotation = i * timeRatio + 0.3f;

                Buttonset[i].Setup(targetZRotation);
                // Both buttons of a pair spin at the same speed in opposite directions, and each
                // step uses up two buttons.
                Buttonset[i + 1].Setup(-targetZRotation);

                i += 2;
            }
        }
    }

    /// <summary>
    /// Must run before the dialogs or mute actions, because they read the selected names set here.
    /// The chosen player is also published to UIChatBox's static fields.
    /// </summary>
    public void ClickEvent(User selectedUser, RemotePlayer p)
    {
        remotePlayer = p;

        string charName = GetDisplayableCharacterName(selectedUser);

        Debug.Log("Name recorded as " + selectedUser.Name + " ||   " + charName);
        UIChatBox.selectedPlayerName = charName;
        UIChatBox.selectedPlayerUser = selectedUser;
        selectedPlayerUserName = selectedUser.Name;
        selectedPlayerIngameName = charName;

        UpdateMuteButtonSprite();
    }

    private void UpdateMuteButtonSprite()
    {
        // A muted player shows the MuteOff icon and an unmuted one shows MuteOn.
        MuteButtonIcon.spriteName = GetMuteStatus() ? "UI_HUD_ButtonIcon_MuteOff" : "UI_HUD_ButtonIcon_MuteOn";
    }

    /// <summary>
    /// Returns "Player" for a null user, a missing charName variable or an empty value.
    /// </summary>
    public static string GetDisplayableCharacterName(User user)
    {
        if (user == null || !user.ContainsVariable("charName"))
        {
            return "Player";
        }

        string characterName = user.GetVariable("charName").GetStringValue();

        if (string.IsNullOrEmpty(characterName))
        {
            return "Player";
        }

        return characterName;
    }

    private bool GetMuteStatus()
    {
        LocalPlayer me = ExplorableRoomLogic.instance.localPlayer;
        // The local user's mute variable is a single string, and the selected user name counts as
        // muted when it appears anywhere within it.
        return me.user.ContainsVariable("mute") && me.user.GetVariable("mute").GetStringValue().Contains(selectedPlayerUserName);
    }

    public void AffirmChangeMuteState()
    {
        // Passes the current state: a muted player is sent with CONTROL false, an unmuted one with
        // CONTROL true.
        Mute(GetMuteStatus());
    }

    public void ShowMuteDialog()
    {
        Debug.Log("Showing mute dialog");

        infoPanelStateController.SetTrigger("Mute");

        muteDialogPlayerName.text = (GetMuteStatus() ? "UNIGNORE " : "IGNORE ") + selectedPlayerIngameName;

        UpdateMuteButtonSprite();
    }

    public void ShowReportDialog()
    {
        Debug.Log("Showing report dialog");

        infoPanelStateController.SetTrigger("Report");

        reportDialogPlayerName.text = "REPORT " + selectedPlayerIngameName;
    }

    public void MuteDialogCancelled()
    {
        infoPanelStateController.SetTrigger("Main");
        UpdateMuteButtonSprite();
        Debug.Log("Mute dialog cancelled");
    }

    void Mute(bool muting)
    {
        SFSObject sendParams = new SFSObject();
        sendParams.PutUtfString("USERNAME", selectedPlayerUserName);
        sendParams.PutBool("CONTROL", !muting);

        // A listener is added for each request and removed only when a MUTE_USER response arrives.
        GameCore.Instance.SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetMuteResponse);
        GameCore.Instance.SmartFox.Send(new ExtensionRequest("MUTE_USER", sendParams));
    }

    void OnGetMuteResponse(BaseEvent evt)
    {
        // Responses for other commands are ignored and leave the listener registered.
        if ((string) evt.Params["cmd"] == "MUTE_USER")
        {
            GameCore.Instance.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetMuteResponse);

            // Reads the mute variable again at response time, so the notification matches the
            // local user's variable as it stands then.
            if (GetMuteStatus())
            {
                ShowNotification(UIPlayerInfoPanel.NotificationType.PlayerMuted);
            }
            else
            {
                ShowNotification(UIPlayerInfoPanel.NotificationType.PlayerUnmuted);
            }
        }
    }

    public void CancelReporting()
    {
        infoPanelStateController.SetTrigger("Main");
    }

    public void UpdateReportReason()
    {
    }

    private void Update()
    {
        var charCount = reportText.label.text.Length;
        // Refreshed every frame, for example "12 / 200" for 12 typed characters with a
        // 200-character limit.
        reportTextCharactherCountLabel.text = charCount + " / " + reportText.characterLimit;
    }

    public void SendReport()
    {
        // Null input values keep the text from the previous report.
        if (reportText.value != null)
            stringReportText = reportText.value;

        if (popupListReasonForReport.value != null)
            stringReportReason = popupListReasonForReport.value;

        // The notification is shown and the panel hidden before the request is sent.
        ShowNotification(UIPlayerInfoPanel.NotificationType.PlayerReported);

        Debug.Log("Sending report   " + selectedPlayerUserName + " " + stringReportText + " " + stringReportReason);

        SFSObject sendParams = new SFSObject();
        sendParams.PutUtfString("USERNAME", selectedPlayerUserName);
        sendParams.PutUtfString("TYPE", stringReportReason);
        sendParams.PutUtfString("MESSAGE", stringReportText);

        GameCore.Instance.SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetMuteResponse);
        GameCore.Instance.SmartFox.Send(new ExtensionRequest("REPORT_USER", sendParams));
    }

    void ShowNotification(UIPlayerInfoPanel.NotificationType type)
    {
        switch (type)
        {
            case UIPlayerInfoPanel.NotificationType.PlayerMuted:
                notificationTitleLabel.text = "PLAYER IGNORED";
                notifcationDescriptionText.text = "You can unignore them at any time by pressing the same button.";
                break;
            case UIPlayerInfoPanel.NotificationType.PlayerUnmuted:
                notificationTitleLabel.text = "PLAYER UNIGNORED";
                notifcationDescriptionText.text = "You can ignore them at any time by pressing the same button.";
                break;
            case UIPlayerInfoPanel.NotificationType.PlayerReported:
                notificationTitleLabel.text = "PLAYER REPORTED";
                notifcationDescriptionText.text = "Thank you.";
                break;
        }

        ShowNotification();
    }

    void ShowNotification()
    {
        // Each tween is reset before it plays, so the fades start from the beginning on every
        // notification.
        alphaBackground.ResetToBeginning();
        alphaInner.ResetToBeginning();
        alphaTitle.ResetToBeginning();
        alphaDescription.ResetToBeginning();
        alphaUnderline.ResetToBeginning();

        alphaBackground.PlayForward();
        alphaInner.PlayForward();
        alphaTitle.PlayForward();
        alphaDescription.PlayForward();
        alphaUnderline.PlayForward();

        // remotePlayer is set by ClickEvent, so a player must have been selected first.
        remotePlayer.CheckMuteStatus();

        // The notification is reparented to this panel's parent before Hide, so it is no longer a
        // child of the panel being hidden.
        notificationEventTransform.parent = transform.parent;
        notificationEventTransform.gameObject.SetActive(true);

        Hide();
    }
}
