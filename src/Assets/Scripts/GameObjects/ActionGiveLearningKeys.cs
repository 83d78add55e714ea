/*
 * Grants each learning-key item the user does not hold whose quest, found through the item's
 * "chpkey" detail, has status H. It shows either a full panel or a small popup per key. If the
 * user held no key beforehand and at least one is now added, it logs a first-acquire event. When
 * ShowDialog is set, readiness and completion wait on the panel it last opened.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;
using InteractionSystem;
using QuestSystem;
using Item;
using System.Collections.Generic;

[CutsceneItem("Specialised", "LearningKeys", CutsceneItemGenre.CameraItem)]
public class ActionGiveLearningKeys : Action {
    /// <summary>
    /// When true, a full item panel is shown for each key actually added, and the readiness and
    /// finish checks follow that panel. This setting takes precedence over ShowItem.
    /// </summary>
    public bool ShowDialog = false;
    public bool ShowItem = true;
    /// <summary>
    /// Holds the last full panel opened. IsReady, ReadyToEnqueue and IsFinished report false while
    /// it holds a reference.
    /// </summary>
    private UIGamePanel currentPanel;

    public override bool IsReady {
        get {
            if (ShowDialog) {
                return currentPanel == null;
            } else {
                return base.IsReady;
            }
        }
    }

    public override bool ReadyToEnqueue {
        get {
            if (ShowDialog) {
                return currentPanel == null;
            } else {
                return base.ReadyToEnqueue;
            }
        }
    }

    protected override void DoActionImpl(InteractionContext context) {
        List<ItemDefn> learningKeys = Item.ItemManager.FilterItemDefinitionsByCategory(ItemManager.Instance.ItemDefinitionsToList(), ItemCategory.LearningKey);
        List<ItemDefn> learningKeysToGive = new List<ItemDefn>();
        foreach (ItemDefn defn in learningKeys) {
            UserItem item = ItemManager.Instance.GetUserItem(defn.key);
            // Only keys with no user item, or a count of zero or less, are candidates for giving.
            if (item == null || item.Count <= 0) {
                string raChapterKey = defn.details.GetString("chpkey");
                Quest learningKeyQuest = QuestManager.Instance.FindQuestByRAChapter(raChapterKey);
                if (learningKeyQuest != null) {
                    if (learningKeyQuest.UserStatus.Equals(Quest.QuestStatus.H)) {
                        learningKeysToGive.Add(defn);
                    }
                }
            }
        }

        // Sampled before any key is added, so the tracking below fires only on the step from
        // holding no key to holding one.
        bool anyLearningKey = HasALearningKey();

        bool learningKeyGiven = false;
        if (learningKeysToGive.Count > 0) {
            foreach(var lr in learningKeysToGive) {
                if (GiveLearningKey(lr)) {
                    learningKeyGiven = true;
                }
            }
        }

        if (!anyLearningKey && learningKeyGiven ) {
            Log.TrackEvent("RALearningKeyFirstAcquire", null);
            Log.TrackGA("RA:LearningKey:AcquireAnyEver");
        }
    }

    static bool HasALearningKey() {
        var learningKeysItems = Item.ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), ItemCategory.LearningKey);
        return learningKeysItems.Find(k => k.Count > 0) != null;
    }

    bool GiveLearningKey(ItemDefn defn) {
        if (defn == null) {
            return false;
        }
        UserItem item = ItemManager.Instance.GetUserItem(defn.key);
        int oldCount = item != null ? item.Count : 0;
        // Success is judged from the count change. For example, oldCount 0 and AddItem returning 1
        // gives a delta of 1, so itemGiven is true.
        int newCount = ItemManager.Instance.AddItem(defn.key, 1);

        bool itemGiven = newCount - oldCount > 0;

        if (ShowDialog) {
            if (itemGiven) {
                UIItemGetPanel panel = UIGamePanelManager.Instance.Show<UIItemGetPanel>(false);
                var uItem = new UserItem(defn.key, newCount - oldCount);

                panel.Populate(uItem, true, true, false, false);
                // With several keys, each panel overwrites this reference, so only the last one is
                // waited on.
                currentPanel = panel;
            }
        } else if (ShowItem) {
            // This popup is shown whether or not the count rose, using the delta as its count.
            UIItemGetSmallPanel panel = UIGamePanelManager.Instance.Show<UIItemGetSmallPanel>(false);
            var uItem = new UserItem(defn.key, newCount - oldCount);
            panel.Populate(uItem);
            AudioService.Instance.UI.PlayUIAudio("ReceiveItem", 0.65f);
            AudioService.Instance.SFX.RequestAndPlaySound(uItem.defn.soundKey, transform);
        }

        return itemGiven;
    }

    public override bool IsFinished {
        get {
            return currentPanel == null;
        }
    }
}
