/*
 * Fills a quest panel from a QuestSystem.Quest: title, initial text, giver avatar, category icon,
 * RP, Aether, one reward item and task rows. Populate stores the quest and drives every step, and
 * it starts two coroutines: one waits for the avatar to hide its name tag, the other downloads the
 * icon. Hide closes the panel and then refreshes the HUD's side-quest icons. Reward rows and task
 * rows are only ever deactivated, never reactivated, except task rows for main quests.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

using Bundles;

public abstract class SideQuestPanelController : UIGamePanel
{
	/// <summary>
	/// One task row set up in the inspector. Populate shows or hides the row through parent and
	/// fills its text through description.
	/// </summary>
	[System.Serializable]
	private class UITask {
		public GameObject parent;
		public UIToggle checkbox;
		public UILabel description;
	}

	/// <summary>
	/// Inside this class, the name PanelType refers to this nested enum, not the global PanelType
	/// that ToType maps.
	/// </summary>
	public enum PanelType
	{
		Description,
		Complete,
	}
	
	[SerializeField]
	private UILabel labelQuestTitle;
    [SerializeField]
    protected UILabel labelQuestDescription;
    [SerializeField]
    private UITexture giverIcon;

	[SerializeField]
	private GameObject aetherParent;
	[SerializeField]
	private UILabel labelAetherAmount;

	[SerializeField]
	private GameObject rpParent;
	[SerializeField]
	private UILabel labelRPAmount;

	[SerializeField]
	private GameObject itemParent;
	[SerializeField]
    private UIUserItem itemReward;

	[SerializeField]
	private UITask[] tasks;
	
    // "shouldn't be here"
    [SerializeField]
    public UITexture iconTexture;
    [SerializeField]
    public VisualAvatar avatar;
	
	/// <summary>
	/// Set by Populate and read by the rest of that call. A null quest leaves the previously stored
	/// quest in place.
	/// </summary>
	QuestSystem.Quest quest;
	
	public override void Hide()
	{
		base.Hide ();

		UIGamePanelManager.Instance.TheHUD.UIQuestIcons.PopulateSideQuests ();
	}
	
	public virtual void Populate(QuestSystem.Quest quest)
	{
		// A null quest is logged and ignored, so the panel keeps whatever it showed before.
		if(quest == null)
		{
			Debug.LogError("Trying to show side quest panel, but passed quest was null!");
			return;
		}
		
        this.quest = quest;
        if (labelQuestTitle)
		{
			labelQuestTitle.text = this.quest.name;
		}
		
		if(labelQuestDescription)
		{
			labelQuestDescription.text = quest.InitialText;
		}

        if (!string.IsNullOrEmpty(this.quest.GiverKey))
        {
			// The avatar loads from the key "Bundle:" plus GiverKey. The coroutine then hides its
			// name tag once the avatar is ready.
			avatar.ChangeNpc("Bundle:" + this.quest.GiverKey);
            StartCoroutine(HideNameTagWhenReady());
        }

        if (iconTexture != null)
        {
            var iconBundleKey = QuestSystem.Quest.CreateCategoryIconBundleKey(quest.CategoryIcon);
            StartCoroutine(BundleManager.Instance.DownloadAndSetUITexture(iconTexture, iconBundleKey));
        }
		
		Item.Package reward = this.quest.rewards;
		Item.PackageItem itemReward = null;

		if (reward != null) {
            // The RP row shows only when its label exists and RP is above zero. Otherwise the
            // row's parent is hidden, so RP 0 hides it.
            if (labelRPAmount && reward.RP > 0)
            {
                labelRPAmount.text = reward.RP.ToString();
            }
            else if (rpParent)
            {
                rpParent.SetActive(false);
            }
            if (labelAetherAmount && reward.Aether > 0)
            {
                labelAetherAmount.text = reward.Aether.ToString();
            }
            else if (aetherParent)
            {
                aetherParent.gameObject.SetActive(false);
            }

		    // Keeps the first non-null item. For the items [null, A, B], A is the only item shown.
		    foreach (Item.PackageItem item in reward.Items) {
			    itemReward = item;
			    if (itemReward != null) {
				    break;
			    }
		    }
		}
		// With no reward package, no non-null item, or no item slot, the item row is hidden.
		if (itemReward != null && this.itemReward) {
			this.itemReward.SetItem(new Item.UserItem(itemReward.ItemKey, itemReward.Amount));
		} else if (itemParent) {
			itemParent.gameObject.SetActive(false);
		}

        if (this.tasks.Length > 0)
        {
            if (this.quest.QuestType == QuestSystem.QuestType.SIDE)
            {
                // For side quests there is one row per condition. With 3 rows and 2 conditions,
                // row 3 is hidden, and a null condition leaves its row's text unchanged.
                for (int i = 0; i < this.tasks.Length; i++)
                {
                    UITask task = this.tasks[i];

                    if (this.quest.conditions.Count <= i)
                    {
                        // No more conditions for this quest, deactivate remaining ui elements
                        task.parent.SetActive(false);
                        continue;
                    }
                    QuestSystem.QuestCondition condition = this.quest.conditions[i];
                    if (condition != null)
                    {
                        task.description.text = condition.ToString();
                    }
                }
            }
            else if (this.quest.QuestType == QuestSystem.QuestType.MAIN)
            {
                // Deactivate all the tasks
                for (int i = 0; i < this.tasks.Length; i++)
                {
                    // Every row starts hidden, so only rows backed by a description of the current
                    // task become visible.
                    tasks[i].parent.SetActive(false);
                }

                // Then activate one by one and set their descriptions
                bool labelActiveTask = false; // Don't want to append the text to each task, so do it only once when the first one shows up
                for (int i = 0; i < this.tasks.Length; i++)
                {
                    UITask task = this.tasks[i];

                    // Rows past the number of descriptions stay hidden. For example, 4 rows and 2
                    // descriptions show rows 1 and 2.
                    if (task == null || quest.CurrentTask.Descriptions.Count <= i)
                    {
                        task.parent.SetActive(false);
                        continue;
                    }

                    QuestSystem.QuestTaskDescription item = quest.CurrentTask.Descriptions[i];
                    task.parent.SetActive(true);
                    task.description.text = item.Text;

                    // Append conditions text to the active task
                    if (labelActiveTask == false && item.IsActiveTask)
                    {
                        labelActiveTask = true; // Make sure not to append text to any other tasks
                        
                        foreach (QuestSystem.QuestCondition condition in quest.CurrentTask.conditions)
                        {
                            // The text of each condition of the current task is added with a
                            // leading space. For descriptions [A, B active, C active], only B gets
                            // this text.
                            task.description.text += " " + condition.GetAppendText();
                        }
						
                    }
                }
            }
        }
    }

    /// <summary>
    /// Polls once per frame until the avatar reports Ready, then hides the first NameTag found
    /// among its children.
    /// </summary>
    private IEnumerator HideNameTagWhenReady()
    {
        while(!avatar.Ready)
        {
            yield return 0;
        }

        NameTag nameTag = avatar.GetComponentInChildren<NameTag>();

        //only sometimes in NonExplorable game panels does a name tag exist
        if (nameTag)
            nameTag.gameObject.SetActive(false);

    }
}
