/*
 * Base for mission board panels that place quest widgets into fixed slot transforms. Show locks
 * the player, builds widgetMapper with an empty entry per slot, and asks the subclass's GetQuests
 * for that many quests. ProcessQuests fills free slots from a quest response and then places the
 * widgets one by one in a coroutine, or shows the no-missions object. Pressing a widget opens a
 * detail panel whose claim starts the quest when a side-quest slot is free. Hide resets the
 * counters, raises a JobBoardClose quest event, unlocks the player and returns the HUD to
 * Explorable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIBoardPanel : UIGamePanel {
    public UIBoardDetailPanel missionDetailPrefab;
    public UIBoardWidget boardWidgetPrefab;

    public Transform widgetContainer;
    public GameObject noMissionsObject;

    public List<Transform> widgetSlotTransforms;

    /// <summary>
    /// Number of slots filled so far; the next fill starts at this index.
    /// </summary>
    protected int widgetsInitialized = 0;
    /// <summary>
    /// One entry per slot transform, in widgetSlotTransforms order, holding a null widget until the
    /// slot is filled.
    /// </summary>
    protected List<KeyValuePair<Transform, UIBoardWidget>> widgetMapper;

    protected List<QuestSystem.Quest> processedQuests = new List<QuestSystem.Quest>();

    protected abstract void GetQuests(int count, List<QuestSystem.Quest> ignoreQuests = null);

    protected void ProcessQuests(QuestSystem.SideQuestResponse response)
    {
        Debug.LogFormat("[Board] Processing quests count={0} with remaining={1}", response.quests.Count, response.remaining);

        // Unity's overloaded equality makes this false once the panel is destroyed, so a late
        // response creates and places no widgets.
        if (this != null)
        {
            if (response.quests.Count > 0)
            {
                noMissionsObject.SetActive(false);
                FillAllSwatchesWithMissionWidgets(response.quests);
                StartCoroutine(PlaceMissionWidgetsOnBoard());

                return;
            }
        }

        // Reached when the response holds no quests.
        noMissionsObject.SetActive(true);
    }

    protected void InitialiseWidgetMapper()
    {
        widgetMapper = new List<KeyValuePair<Transform, UIBoardWidget>>();

        foreach (Transform slot in widgetSlotTransforms)
        {
            widgetMapper.Add(new KeyValuePair<Transform, UIBoardWidget>(slot, null));
        }
    }

    // the widget itself is now sending itself as a param, so we can better identify a selected widget
    protected void OnWidgetPress(UIBoardWidget pressedWidget)
    {
        DisplayDetailPanel(pressedWidget);
    }

    protected void FillAllSwatchesWithMissionWidgets(List<QuestSystem.Quest> quests)
    {
        // i stays at the starting slot while j walks on, stopping at the last quest or the last
        // slot. With six slots, four already filled and five quests, slots 4 and 5 get quests 0
        // and 1, and the other three quests are not placed.
        for (int i = widgetsInitialized, j = widgetsInitialized; j < i + quests.Count && j < widgetMapper.Count; ++j)
        {
            int questIndex = j - i;

            KeyValuePair<Transform, UIBoardWidget> kvp = new KeyValuePair<Transform, UIBoardWidget>(widgetMapper[j].Key, CreateNewMissionWidget(widgetMapper[j].Key));
            kvp.Value.Initialise(quests[questIndex], OnWidgetPress);
            widgetMapper[j] = kvp;

            ++widgetsInitialized;
        }
    }

    protected UIBoardWidget CreateNewMissionWidget(Transform parent)
    {
        GameObject obj = NGUITools.AddChild(parent.gameObject, boardWidgetPrefab.gameObject);
        return obj.GetComponent<UIBoardWidget>();
    }

    /// <summary>
    /// True when every created widget has both icons loaded; empty slots are ignored, so an
    /// all-empty board counts as ready.
    /// </summary>
    protected bool MissionWidgetsReady
    {
        get
        {
            foreach (KeyValuePair<Transform, UIBoardWidget> pair in widgetMapper)
            {
                if (pair.Value != null)
                {
                    if (!pair.Value.Ready)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }

    protected IEnumerator PlaceMissionWidgetsOnBoard()
    {
        // Placement starts at the end of the current frame, then each filled slot is placed in
        // order 0.05 s apart, so four widgets span 0.15 s.
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < widgetMapper.Count; ++i)
        {
            if (widgetMapper[i].Value != null)
            {
                widgetMapper[i].Value.Place();
                yield return new WaitForSeconds(0.05f);
            }
        }
    }

    protected void RemoveAllWidgetsFromBoard()
    {
        for (int i = 0; i < widgetMapper.Count; ++i)
        {
            KeyValuePair<Transform, UIBoardWidget> kvp = widgetMapper[i];
            UIBoardWidget widget = kvp.Value;
            if (widget != null)
            {
                kvp = new KeyValuePair<Transform, UIBoardWidget>(kvp.Key, null);
                widget.Remove();
            }
        }
    }

    protected void ReplaceMissingWidgets()
    {

    }

    protected void DisplayDetailPanel(UIBoardWidget widget)
    {
        UIBoardDetailPanel panel = CreateNewMissionDetailPanel(widgetContainer);
        // Each press creates a new detail panel; the last argument is true when no side-quest slot
        // is free.
        panel.Initialise(widget, OnDetailPanelClaim, !QuestSystem.QuestManager.Instance.IsSideQuestSlotAvailable);
    }

    protected void OnDetailPanelClaim(UIBoardWidget correspondingWidget)
    {
        // Availability is checked again here; with no free slot, the claim does nothing.
        if(QuestSystem.QuestManager.Instance.IsSideQuestSlotAvailable)
        {
            QuestSystem.QuestManager.Instance.StartQuestAsync(correspondingWidget.Quest.QuestKey, (success) =>
            {
                // The widget is destroyed whatever success value the callback reports.
                NGUITools.Destroy(correspondingWidget.gameObject);
            }, false);
        }
    }

    protected UIBoardDetailPanel CreateNewMissionDetailPanel(Transform parent)
    {
        GameObject obj = NGUITools.AddChild(parent.gameObject, missionDetailPrefab.gameObject);
        return obj.GetComponent<UIBoardDetailPanel>();
    }

    public override void Show()
    {
        base.Show();
        ExplorableRoomLogic.instance.SetPlayerLock(true);
        InitialiseWidgetMapper();
        // Quests are requested for exactly as many slots as the board has.
        GetQuests(widgetMapper.Count);

        processedQuests.Clear();
    }

    public override void Hide()
    {
        // Resetting makes the next fill start from slot zero again.
        widgetsInitialized = 0;

        processedQuests.Clear();

        QuestSystem.QuestEvent questEvent = new QuestSystem.QuestEvent("JobBoardClose");
        QuestSystem.QuestManager.Instance.ProcessEvent(questEvent);

        ExplorableRoomLogic.instance.SetPlayerLock(false);
        // The HUD always returns to Explorable mode on close.
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Explorable;
        base.Hide();
    }
}
