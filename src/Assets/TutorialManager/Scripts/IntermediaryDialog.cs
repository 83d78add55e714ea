using System.Collections.Generic;
using UnityEngine;
using BeldaRel;

/// <summary>
/// <para>Ammends the created UI dialog with tutorial-specific dialog actions.</para>
/// </summary>
public class IntermediaryDialog : MonoBehaviour
{
    /// <summary>
    /// Which dialog is being hooked. Each value maps to its own teaching flag on TutorialManager.
    /// </summary>
    private enum TutorialType {
        HudInteraction,
        BanterInteraction
    };

    private TutorialManager tutorialManager;
    private Dictionary<TutorialType, UIDialog> dialogs = new Dictionary<TutorialType, UIDialog>();


    /// <summary>
    /// Event registration should happen at Start since this component is loaded alongside others on scene load.
    /// </summary>
    private void Start()
    {
        // Outside explorable mode no handlers are attached, and tutorialManager is left unset.
        if (UIGamePanelManager.Instance.TheHUD.Mode != HUDMode.Explorable)
        {
            return;
        }

        tutorialManager = GetComponentInParent<TutorialManager>();

        // Banter panels appear later, so each one is hooked as it is shown. The HUD communicator
        // dialog already exists and is hooked straight away.
        UIGamePanelManager.Instance.OnShow.Subscribe(panel =>
        {
            if (UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Explorable)
            {
                UIBanterPanel banterpanel = panel as UIBanterPanel;
                if (banterpanel)
                {
                    AttachToUIDialog(banterpanel.dialogUI, TutorialType.BanterInteraction);
                }
            }
        });

        AttachToUIDialog(UIGamePanelManager.Instance.TheHUD.UICommunicator.dialogUI, TutorialType.HudInteraction);        
    }

    private void AttachToUIDialog(UIDialog dialog, TutorialType type)
    {
        // Handlers are attached only if teaching is on at attach time. They check the flag again
        // when they fire, because it may have been switched off since.
        if (!IsCurrentlyTeaching(type))
        {
            return;
        }

        dialog.OnNextNode += delegate (InputNode node)
        {
            tutorialManager.RemoveTarget(true);

            // If we have a conversation, there's a possibility that our node will have changed since the tutorial started
            if (!IsCurrentlyTeaching(type))
            {
                return;
            }

            if (node is QuestSystem.ConversationNode)
            {
                TriggerTutorialAnimation(dialog, false);
            }
            else
            {
                tutorialManager.RemoveTarget(true);
            }
        };

        dialog.OnPlayerChoice += delegate
        {
            tutorialManager.RemoveTarget(true);

            // Di escape doesn't register as player choice in UIDialog, and also doesn't trigger the 'click to continue' by default.
            TriggerTutorialAnimation(dialog, true);
        };

        // Only the most recently attached dialog is kept for each type.
        dialogs[type] = dialog;
    }

    private bool IsCurrentlyTeaching(TutorialType type) {
        switch (type)
        {
            case TutorialType.HudInteraction:
                return tutorialManager.teachingHUDInteraction;

            case TutorialType.BanterInteraction:
                return tutorialManager.teachingBanterInteraction;

            default:
                return false;
        }
    }

    private void TriggerTutorialAnimation(UIDialog dialog, bool ignorePlayerChoices)
    {
        if (dialog.node == null || dialog.phrase == null || dialog.WillAutoComplete)
        {
            return;
        }

        // When the node offers several choices the player must pick one, so no tap-to-continue
        // pointer is shown. Calls made after a choice skip this check.
        if (!ignorePlayerChoices && dialog.node.choices.Count > 1)
        {
            return;
        }

        UISprite sprite = dialog.phrase.Border;
        // The offset runs from the border's centre toward its lower right. For example, a 200x80
        // border at scale 1 gives (75, -44).
        Vector2 spritePosition = sprite.localSize / 2;
        spritePosition.x *= sprite.transform.lossyScale.x * 0.75f;
        spritePosition.y *= -sprite.transform.lossyScale.y * 1.1f;

        tutorialManager.SetTarget(sprite.gameObject, true, tutorialManager.DialogHelperDelay, spritePosition, string.Empty, true, true);
    }
}
