/*
 * Awards at most one journal page per run. It scans every item definition in the PostmansPage
 * category and keeps each one the player lacks and whose quest, looked up by the definition's
 * "qkey" detail, has status H. The first of these is given. Whenever there was a candidate, every
 * PRP_PostBox prop in the room is reset to "Default". A page never owned before opens the full
 * item panel, which is kept in currentPanel and read by IsFinished and ReadyToEnqueue. A page
 * whose user item already exists opens the small panel and plays sounds instead.
 */
using System.Collections.Generic;
using CinemaDirector;
using InteractionSystem.Actions;
using InteractionSystem.Manager;
using Item;
using QuestSystem;

/// <summary>
/// This action gives journal pages to players when they have done certain quests.
/// It is specifically used by the postmistress at the post office.
/// </summary>
[CutsceneItem("Specialised", "Postbox Page", CutsceneItemGenre.ActionItem)]
public class ActionGivePostboxPage : Action
{
    public bool ShowDialog;

    /// <summary>
    /// Assigned only when the full item-get panel opens. IsFinished, and ReadyToEnqueue while
    /// ShowDialog is set, both wait for it to be null.
    /// </summary>
    private UIGamePanel currentPanel;

    public override bool IsReady
    {
        get
        {
            return base.IsReady;
        }
    }

    public override bool ReadyToEnqueue
    {
        get
        {
            // With ShowDialog set, the base readiness is ignored and enqueuing depends only on the
            // panel.
            if (ShowDialog)
            {
                return currentPanel == null;
            }

            return base.ReadyToEnqueue;
        }
    }

    protected override void DoActionImpl(InteractionContext context)
    {
        List<ItemDefn> journalPageDefns = ItemManager.FilterItemDefinitionsByCategory(ItemManager.Instance.ItemDefinitionsToList(), ItemCategory.PostmansPage);
        List<ItemDefn> resultDefinitions = new List<ItemDefn>();

        for (int i = 0; i < journalPageDefns.Count; i++)
        {
            ItemDefn itemDefn = journalPageDefns[i];
            UserItem userItem = ItemManager.Instance.GetUserItem(itemDefn.key);

            // A definition counts as missing when there is no user item, or when its count is zero
            // or below.
            if (userItem == null || userItem.Count <= 0)
            {
                var questKey = itemDefn.details.GetString("qkey");
                var quest = QuestManager.Instance.GetQuest(questKey);

                if (quest != null)
                {
                    // A definition whose quest key finds no quest is skipped, and only a quest in
                    // status H adds a candidate.
                    if (quest.UserStatus.Equals(Quest.QuestStatus.H))
                    {
                        resultDefinitions.Add(itemDefn);
                    }
                }
            }
        }

        // Sampled before the award so that a first-ever page can be detected. For example, a
        // player with no pages who is given one has false here and true from GiveJournalPage, so
        // both tracking events fire.
        var hasJournalPageBeforeThisAction = HasAJournalPage();
        var givenNewPage = false;

        if (resultDefinitions.Count > 0)
        {
            // Only the first candidate in definition order is given. Any others stay candidates
            // for later runs.
            givenNewPage = GiveJournalPage(resultDefinitions[0]);

            // This runs whenever a candidate existed, even if GiveJournalPage reported that
            // nothing was awarded.
            List<Prop> props = PropManager.Instance.GetAllPropsInExplorableRoom("PRP_PostBox");

            for (int i = 0; i < props.Count; i++)
            {
                if (props[i].stateMachine.CurrentState.StateName != "Default")
                {
                    props[i].ChangeState("Default");
                }
            }
        }

        if (!hasJournalPageBeforeThisAction && givenNewPage)
        {
            Log.TrackEvent("RALearningKeyFirstAcquire");
            Log.TrackGA("RA:LearningKey:AcquireAnyEver");
        }
    }

    private static bool HasAJournalPage()
    {
        return
            ItemManager.FilterUserItemsByCategory(
                ItemManager.Instance.UserItemsToList(),
                ItemCategory.PostmansPage).Find(k => k.Count > 0) !=
            null;
    }

    /// <summary>
    /// Reports whether AddItem raised the count. For example, with no user item the old count is 0;
    /// if AddItem returns 1, the difference is 1 and the page is awarded. If AddItem returns the
    /// unchanged count, such as 2 after 2, nothing is shown and false is returned.
    /// </summary>
    private bool GiveJournalPage(ItemDefn defn)
    {
        if (defn == null)
        {
            return false;
        }

        var userItem = ItemManager.Instance.GetUserItem(defn.key);
        var userCount = userItem != null ? userItem.Count : 0;
        var newUserCount = ItemManager.Instance.AddItem(defn.key, 1);
        var wasAwarded = (newUserCount - userCount) > 0;

        if (wasAwarded)
        {
            // A null user item means the page was never owned, so the full panel opens and is
            // tracked. An existing record, even at count zero, gets the small untracked panel with
            // the UI sound and the item's own sound.
            if (userItem == null)
            {
                UIItemGetPanel panel = UIGamePanelManager.Instance.Show<UIItemGetPanel>(false);
                // The panel shows the amount gained, not the new total.
                var userItemNew = new UserItem(defn.key, newUserCount - userCount);

                panel.Populate(
                    userItemNew,
                    false,
                    true,
                    false);

                currentPanel = panel;
                return wasAwarded;
            }
            else
            {
                UIItemGetSmallPanel panel =
                    UIGamePanelManager.Instance.Show<UIItemGetSmallPanel>(false);

                var userItemNew =
                    new UserItem(
                        defn.key,
                        newUserCount - userCount);

                panel.Populate(userItemNew);
                AudioService.Instance.UI.PlayUIAudio("ReceiveItem", 0.65f);

                AudioService.Instance.SFX.RequestAndPlaySound(
                    userItemNew.defn.soundKey,
                    gameObject.transform,
                    1.0f,
                    0.0f,
                    1.0f,
                    false
                    );
            }
        }

        return wasAwarded;
    }

    /// <summary>
    /// Stays false while a full panel is held in currentPanel.
    /// </summary>
    public override bool IsFinished
    {
        get
        {
            return currentPanel == null;
        }
    }

    public bool ShowItem = true;
}
