/*
 * Shows a quest's issued screen. Initialise restarts the entrance tween and stores the quest, then
 * fills the title and initial text, the giver's avatar, the task list and the rewards. The abandon
 * button is shown only for side quests, and the giver's issue dialogue plays when GiverKey is
 * non-empty. Abandoning asks for confirmation, sends an abandon request with the quest key and
 * hides the panel. Only when the request reports success is the quest marked abandoned and removed
 * from the active list. Hiding also refreshes the HUD side quest icons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UISideQuestPanel : UIGamePanel
{
    public UITweener tweenOn;
    
    public UILabel QuestTitleLabel;
    public UILabel QuestDescLabel;
    public GameObject AbandonQuestButton;

    protected QuestSystem.Quest quest;

    private const string dialogueSoundKey = "SND_Dialogue_{0}_QuestIssued";

    public VisualAvatar avatar;

    public UIQuestTaskManager taskManager;

    public UIQuestRewardsManager rewardsManager;
    
    public virtual void Initialise(QuestSystem.Quest quest)
    {
        tweenOn.ResetToBeginning();
        tweenOn.enabled = true;

        this.quest = quest;
        this.Populate();

        if (! string.IsNullOrEmpty(this.quest.GiverKey))
        {
            AudioService.Instance.SFX.RequestAndPlaySound(string.Format(UISideQuestPanel.dialogueSoundKey, quest.GiverKey), base.transform, 1f, 0.2f, 1.5f, false);
        }
    }

    private void Populate()
    {
        PopulateWithData();
        PopulateWith3DNPC();
        PopulateWithTasks();
        PopulateWithRewards();
        // Main quests cannot be abandoned from here, because the button stays hidden for any type
        // other than SIDE.
        AbandonQuestButton.SetActive(this.quest.QuestType == QuestSystem.QuestType.SIDE);
    }

    #region utility

    private void PopulateWithData()
    {
        //display these guys at the npc/banner level
        QuestTitleLabel.text = this.quest.name;
        QuestDescLabel.text = this.quest.InitialText;
    }

    private void PopulateWith3DNPC()
    {
        if (this.quest.GiverKey == null)
        {
            return;
        }

        avatar.ChangeNpc("Bundle:" + this.quest.GiverKey);
        StartCoroutine(HideNameTagWhenReady());
    }

    private void PopulateWithTasks()
    {
        // The task manager fills its rows in a coroutine, so the rows appear over time after this
        // returns.
        this.taskManager.Populate(this.quest);
    }

    public void PopulateWithRewards()
    {
        rewardsManager.Populate(this.quest.rewards);
    }

    public void ClickAbandonQuest()
    {
        // The Abandon choice runs the lambda below; Cancel is given no action.
        var panel = UIGamePanelManager.Instance.Show<GenericConfirmationPanel>(false);

        panel.Populate("Abandon Quest?", "Are you sure you want to abandon this quest?", "Abandon", () =>
        {
            var abandonRequest = new TAAbandonQuestER(GameCore.Instance.SmartFox, (success) =>
            {
                // On failure nothing changes locally. On success the quest is looked up again by
                // QuestKey, and the callback stops if the quest is gone. Otherwise the quest is
                // marked abandoned and every active quest with that key is removed.
                if (!success) return;

                var questitem = QuestSystem.QuestManager.Instance.GetQuest(this.quest.QuestKey);

                if (questitem == null) return;

                questitem.SetAbandoned();

                QuestSystem.QuestManager.Instance.activeQuests.RemoveAll((q) => { return q.QuestKey == this.quest.QuestKey; });

                UIGamePanelManager.Instance.TheHUD.UIQuestIcons.PopulateSideQuests();
            });
            abandonRequest.InitializeData(this.quest.key);
            abandonRequest.Send(null);

            // Hides without waiting for the request's result. On success the callback refreshes
            // the side quest icons again after the quest is removed.
            this.Hide();
        }, "Cancel", null);
    }
    public override void Hide()
    {
        base.Hide();
        UIGamePanelManager.Instance.TheHUD.UIQuestIcons.PopulateSideQuests();
    }


    private IEnumerator HideNameTagWhenReady()
    {
        // Waits frame by frame for the avatar to be Ready before searching for its NameTag.
        while (!this.avatar.Ready)
        {
            yield return 0;
        }

        NameTag nameTag = this.avatar.GetComponentInChildren<NameTag>();
        if (nameTag)
        {
            nameTag.gameObject.SetActive(false);
        }
    }
    #endregion
}
