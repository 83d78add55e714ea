/*
 * Makes the quest icons glow while the quest tutorial is active, and stops once a quest is
 * clicked. If the communicator is already enabled, the glow starts at once. Otherwise it waits for
 * the communicator dialog to end. SetQuestIconTutorialTarget points at the first quest icon after
 * a 10-second delay.
 */
using UnityEngine;

public class IntermediaryQuest : MonoBehaviour
{
    private const float QuestIconTapHelpDelay = 10.0f;

    public TutorialManager tutorialManager;

    private void Start()
	{
        if (!tutorialManager.teachingQuestInteraction)
        {
            return;
        }

		if (UIGamePanelManager.Instance.TheHUD.IsCommunicatorEnabled())
		{
			if (tutorialManager.teachingQuestInteraction)
			{
				UIGamePanelManager.Instance.TheHUD.UIQuestIcons.SetQuestIconGlowColor(true);
			}
		}
		else
		{
			// The flag is checked again inside the handler because it may have been cleared before
			// the dialog ends.
			UIGamePanelManager.Instance.TheHUD.UICommunicator.dialogUI.OnDialogEnd += delegate
			{
				if (tutorialManager.teachingQuestInteraction)
				{
					UIGamePanelManager.Instance.TheHUD.UIQuestIcons.SetQuestIconGlowColor(true);
				}
			};
		}
	}

    public void ViewChange(UIQuestHUDPopup.QuestState state)
    {
        if (!tutorialManager.teachingQuestInteraction)
        {
            return;
        }
        
		if (state == UIQuestHUDPopup.QuestState.QuestClicked)
		{
			tutorialManager.teachingQuestInteraction = false;

			UIGamePanelManager.Instance.TheHUD.UIQuestIcons.SetQuestIconGlowColor(false);
		}
    }

	private void SetQuestIconTutorialTarget()
	{
		// QuestIcons must hold at least one entry, because index 0 is read directly.
		UITexture questIconTexture = UIGamePanelManager.Instance.TheHUD.UIQuestIcons.QuestIcons[0].questIcon;

		// We want the point to roughly align with the bottom middle of the quest icon
		Vector3 point = Vector3.up * -questIconTexture.height * questIconTexture.transform.lossyScale.y;

		// For example, an icon height of 64 with a lossy y scale of 0.5 gives an offset of (0,
		// -32, 0).
		tutorialManager.SetTarget(questIconTexture.gameObject, true, QuestIconTapHelpDelay, point, string.Empty, true, true);
	}
}
