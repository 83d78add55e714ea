/*
 * Fills the HUD's quest icons. After waiting for the main quest and the communicator, the main
 * quest takes the first icon, active side quests fill the next ones, and leftover icons are
 * hidden. The popup shows and raises questUpdate when any icon was filled, and hides otherwise.
 * Permission and episode events refresh the mode of every icon holding a quest.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class UIQuestHUDPopup : UIHUDElement
{
    public enum QuestState
    {
        QuestIconShown,
        QuestClicked
    }

    public delegate void ViewUpdateHandler(QuestState state);

    /// <summary>
    /// Starts with an empty delegate, so UpdateQuest can raise it with no subscribers.
    /// </summary>
    public event ViewUpdateHandler questUpdate = delegate { };
    public UIQuestIconController[] QuestIcons;

    void Awake()
    {
        Singleton<PermissionManager>.Instance.OnPermissionUpdate += HandlePermissionUpdate;
        Singleton<EpisodeManager>.Instance.OnNextEpisodeActivate += HandleNextEpisodeActivate;
    }

    void OnDestroy()
    {
        // Unsubscribes only from managers that are still created.
        if (Singleton<PermissionManager>.IsCreated)
        {
            Singleton<PermissionManager>.Instance.OnPermissionUpdate -= HandlePermissionUpdate;
        }

        if (Singleton<EpisodeManager>.IsCreated)
        {
            Singleton<EpisodeManager>.Instance.OnNextEpisodeActivate -= HandleNextEpisodeActivate;
        }
    }

    public void PopulateSideQuests()
    {
        StartCoroutine(PopulateSideQuestsAsync());
    }

    public void SetQuestIconGlowColor(bool tutorialMode)
    {
        // Only the first icon gets the glow colour; it holds the main quest when one exists.
        QuestIcons[0].SetGlowColor(tutorialMode);
    }

    IEnumerator PopulateSideQuestsAsync()
    {
        int iterator = 0;
        bool showingAny = false;

        // Wait until the main quest is here.
        while (QuestSystem.QuestManager.Instance.WaitingForMainQuest)
        {
            // Both waits poll once per frame.
            yield return null;
        }

        while (!UIGamePanelManager.Instance.TheHUD.IsCommunicatorEnabled())
        {
            yield return null;
        }

        // Setup and Show the main quest.
        if (QuestSystem.QuestManager.Instance.HasMainQuest)
        {
            // The second argument is true when the quest's status is NewQuest. With no main quest,
            // side quests start at the first icon.
            this.QuestIcons[iterator].Generate(QuestSystem.QuestManager.Instance.MainQuest, QuestSystem.QuestManager.Instance.MainQuest.ToShowStatus == QuestSystem.Quest.UpdateStatus.NewQuest);
            showingAny = true;
            iterator++;
        }
        else
        {
            Debug.LogError("NO MAIN QUEST");
        }

        // Setup and Show the sidequests that are available or active.
        var sideQuests = QuestSystem.QuestManager.Instance.FindActiveSidequests().ToList();
        foreach (var sideQuest in sideQuests)
        {
            // Side quests with status NewTask are skipped, and filling stops when the icons run
            // out.
            if (sideQuest.ToShowStatus != QuestSystem.Quest.UpdateStatus.NewTask)
            {
                if (iterator >= this.QuestIcons.Length)
                {
                    break;
                }

                QuestIcons[iterator].gameObject.SetActive(true);
                QuestIcons[iterator].Generate(sideQuest, sideQuest.ToShowStatus == QuestSystem.Quest.UpdateStatus.NewQuest);
                showingAny = true;
                iterator++;
            }
        }

        while (iterator < this.QuestIcons.Length)
        {
            // Setup and Hide the remaining quest icons.
            this.QuestIcons[iterator].Hide();
            iterator++;
        }

        if (showingAny)
        {
            this.Show();
            this.UpdateQuest(QuestState.QuestIconShown);
        }
        else
        {
            this.Hide();
        }
    }

    public void ShowUpdated(QuestSystem.Quest quest)
    {
        if (quest == null)
        {
            return;
        }

        foreach (var icon in QuestIcons)
        {
            if (icon.Quest != null && icon.Quest.key == quest.key)
            {
                icon.ShowUpdatedEffect();
            }
        }

        // The status is cleared to None even when no icon matched.
        quest.ToShowStatus = QuestSystem.Quest.UpdateStatus.None;
    }

    public void RefreshIconMode(QuestSystem.Quest quest)
    {
        if (quest == null)
        {
            return;
        }

        foreach (var icon in QuestIcons)
        {
            if (icon.Quest != null && icon.Quest.key == quest.key)
            {
                // The second argument is true only for main-type quests, while RefreshAllIcons
                // passes false for every icon.
                icon.RefreshMode(false, icon.Quest.QuestType == QuestSystem.QuestType.MAIN);
            }
        }
    }

    public void UpdateQuest(QuestState quest)
    {
        questUpdate(quest);
    }

    private void HandlePermissionUpdate(string permission)
    {
        RefreshAllIcons();
    }

    private void HandleNextEpisodeActivate(EpisodeCode episode)
    {
        RefreshAllIcons();
    }

    private void RefreshAllIcons()
    {
        foreach (var icon in QuestIcons)
        {
            if (icon.Quest != null)
            {
                icon.RefreshMode(false, false);
            }
        }
    }
}
