/*
 * Drives the learning machine screen for one chapter. LoadMachine starts a coroutine that waits
 * for the chapter data and the server's activity count. It then builds one engine card for each
 * unlocked activity, plus tool cards. OpenActivity hands a card's activity to its panel and hides
 * the machine until the panel's OnHide calls back. CompleteCurrentActivity grants rewards, marks
 * the activity complete, tells the server, and may request the next activities through
 * UnlockNextActivity. Layout offsets, counters and the current activity are shared fields that
 * UnloadChapter resets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#region RA.LearningMachine

namespace ResistanceAcademy
{
public class LearningMachineController : UIGamePanel
{
    /// <summary>
    /// Set only inside Initialise, so it stays null until LoadMachine has run; engine cards reach
    /// this controller through it.
    /// </summary>
    public static LearningMachineController Instance { get; private set; }
    /// <summary>
    /// Created the first time a comparison engine is opened and kept afterwards;
    /// CompleteCurrentActivity hides it when that activity completes.
    /// </summary>
    public ComparisonEnginePanelController ComparisonEnginePanel { get; private set; }


    public LearningMachineHeaderController headerController;
    public LearningMachineKeyHole keyController;
    
    public UIPanel activityContainer;
    public UIPanel toolsContainer;

    public LearningMachineEngineActivityController engineActivityPrefab;
    public LearningMachineToolController toolPrefab;
    public GameObject returnButton;

    public BoxCollider scrollviewDragger;
    /// <summary>
    /// Tool cards keyed by activity type cast to ToolType, so each key gets at most one card per
    /// chapter load.
    /// </summary>
    public Dictionary<ToolType, LearningMachineToolController> LearningMachineTools = new Dictionary<ToolType, LearningMachineToolController>();

    private UIScrollView scrollview;
    private ResistanceAcademyLoader loader;
    private ChapterData chapterData;
    private List<LearningMachineEngineActivityController> engines = new List<LearningMachineEngineActivityController>();
    private ActivityData currentActivity;
    private UIGamePanel currentActivityPanel;

    /// <summary>
    /// Y position for the next engine card; starts at -150 and drops 375 per card.
    /// </summary>
    private float activityControllerYOffset = -150f;
    /// <summary>
    /// Y position for the next tool card; drops 200 per card.
    /// </summary>
    private float toolControllerYOffset = 0f;
    /// <summary>
    /// -1 means the server has not yet replied with the chapter's activity count; Initialise waits
    /// while it is negative.
    /// </summary>
    private int totalNumberOfEngines = -1;
    /// <summary>
    /// Cards created so far; decides left or right placement, whether pipes show, and the stagger
    /// delay at first load.
    /// </summary>
    private int numberOfUnlockedEngines = 0;

    /// <summary>
    /// These realtime stamps give session, chapter and activity lengths in seconds for analytics.
    /// </summary>
    private float lastTimeOpened;
    private float lastTimeChapterStart;
    private float lastTimeActivityStart;

    public bool IsChapterLoaded { get; private set; }

    #region UIGamePanel override

    /// <summary>
    /// IsChapterLoaded becomes true at once, before the coroutine has fetched chapterData, so the
    /// flag can be true while loading is still in progress.
    /// </summary>
    public void LoadMachine(string chapterKey)
    {
        StartCoroutine(Initialise(chapterKey));
        IsChapterLoaded = true;
        returnButton.SetActive(true);

        // The inventory bar stays hidden while a chapter is loaded; UnloadChapter and Hide lift
        // the override.
        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(true);
    }

    public void UnloadChapter()
    {
        // Unloading is refused while an activity panel is set, leaving all cards and state in
        // place.
        if (currentActivityPanel != null)
        {
            return;
        }

        // Logged before clearing anything, since it reads chapterData and the chapter start time.
        OnChapterClose();
        IsChapterLoaded = false;
        DestroyChildren(activityContainer.transform);
        DestroyChildren(toolsContainer.transform);

        // Back to the declared starting values, so the next load lays cards out from the top and
        // waits for a fresh count.
        activityControllerYOffset = -150f;
        toolControllerYOffset = 0f;
        totalNumberOfEngines = -1;
        numberOfUnlockedEngines = 0;

        headerController.titleLabel.text = "INSERT KEY...";

        scrollview.UpdatePosition();
        keyController.Reset();
        returnButton.SetActive(false);

        // Scrolling stays off until the next engine card is created.
        scrollview.enabled = false;
        
        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(false);
    }

    public override void Show()
    {
        base.Show();
        StartCoroutine(PlayShowSound());
        UIGamePanelManager.Instance.HideModal();
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.ResistanceAcademy;
        ExplorableRoomLogic.instance.SetPlayerLock(true);

        // The scroll view is looked up here, so Show must run before LoadMachine or UnloadChapter,
        // both of which use it.
        scrollview = GetComponentInChildren<UIScrollView>();
        scrollview.enabled = false;

        // The PlayerPrefs flag makes the first-start events fire only once until the preference is
        // cleared.
        if (PlayerPrefs.GetInt("Analytics.RA.LearningMachine.HasOpened", 0) == 0)
        {
            Log.TrackEvent("RALearningMachineFirstStart");
            Log.TrackGA("RA:LearningMachine:OpenEver");
            PlayerPrefs.SetInt("Analytics.RA.LearningMachine.HasOpened", 1);
        }

        Log.TrackEvent("RALearningMachineSessionStart");
        Log.TrackGA("RA:LearningMachine:SessionStart");
        lastTimeOpened = Time.realtimeSinceStartup;
    }

    public override void Hide()
    {
        base.Hide();
        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(false);
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Explorable;
        ExplorableRoomLogic.instance.SetPlayerLock(false);

        // Chapter close is logged here too, but IsChapterLoaded is left true, so the cards remain
        // for the next Show.
        if (IsChapterLoaded)
        {
            OnChapterClose();
        }

        // Seconds since the last Show.
        float length = Time.realtimeSinceStartup - lastTimeOpened;
        Log.TrackEvent("RALearningMachineSessionEnd", new Plist
        {
            { "length", length } // Seconds
        });
        Log.TrackGA("RA:LearningMachine:SessionEnd", length);
    }

    private void OnChapterClose()
    {
        string chapterKey = chapterData.ChapterDefinition.Key;
        float length = Time.realtimeSinceStartup - lastTimeChapterStart;
        Log.TrackEvent("RALearningMachineChapterClose", new Plist
        {
            { "key", chapterKey },
            { "length", length } // Seconds
        });
        Log.TrackGA($"RA:LearningMachine:ChapterClose:{chapterKey}", length);
    }

    #endregion

    #region Initialise

    /// <summary>
    /// Runs over several frames. It registers the instance, starts the chapter load and clears the
    /// tool and engine lists. It polls once per frame until the loader has the chapter, then fills
    /// the header. Next it asks the server for the chapter's activity count and polls until the
    /// callback replaces the -1. Only then does it create cards, because pipe display compares
    /// against that count.
    /// </summary>
    private IEnumerator Initialise(string chapterKey)
    {
        Instance = this;

        Log.TrackEvent("RALearningMachineChapterOpen", new Plist
        {
            { "key", chapterKey }
        });
        Log.TrackGA($"RA:LearningMachine:ChapterOpen:{chapterKey}");
        lastTimeChapterStart = Time.realtimeSinceStartup;

        loader = new ResistanceAcademyLoader();

        loader.LoadChapter(chapterKey, false);

        // Reset tools
        LearningMachineTools.Clear();
        engines.Clear();

        while (!loader.TryGetLoadedChapter(chapterKey, out chapterData))
        {
            yield return 0;
        }

        PopulateHeader();

        // The callback only stores the count; the loop below is what waits for it.
        TAExtensionRequestUtility.GetRAChapterActivityCount(Singleton<GameCore>.Instance.SmartFox, count => { totalNumberOfEngines = count; }, chapterData.ChapterDefinition.Key);

        while (totalNumberOfEngines < 0)
        {
            yield return 0;
        }

        LoadUnlockedActivities();
    }

    #endregion

    #region Menu Buttons

    /// <summary>
    /// Any open activity panel is hidden before this panel.
    /// </summary>
    public void Close()
    {
        if (currentActivityPanel != null)
        {
            currentActivityPanel.Hide();
        }

        Hide();
    }
    #endregion

    #region Populate Reward Machine
    private void PopulateHeader()
    {
        if (headerController != null)
        {
            headerController.Populate(chapterData.ChapterDefinition);
        }
    }

    /// <summary>
    /// An activity is shown only when the chapter's user activities hold an entry with the same
    /// key; other definitions count as locked. The delay uses the count before each card is added,
    /// giving 0, 0.75 and 1.5 seconds for the first three cards.
    /// </summary>
    private void LoadUnlockedActivities()
    {
        foreach (ActivityDefinition def in chapterData.ChapterDefinition.Activities)
        {
            if (def == null)
            {
                continue;
            }

            UserActivityData userActivityData = chapterData.MainUserActivities.Find(ua => ua.Key == def.Key);

            if (userActivityData != null)
            {
                CreateActivityController(new ActivityData(def, userActivityData), userActivityData.IsComplete, numberOfUnlockedEngines * 0.75f);

                if (def.ToolType != ToolType.None)
                {
                    CreateToolController(def);
                }
            }
        }
    }

    /// <summary>
    /// Cards alternate sides: an even count before adding puts the card at x 150, an odd one at x
    /// 100, each 375 units below the last. For a chapter of 3 activities the cards land at
    /// (150,-150), (100,-525) and (150,-900). The first two get pipes, but the third does not,
    /// because the count after adding equals the total.
    /// </summary>
    private void CreateActivityController(ActivityData activityData, bool completed, float delay)
    {
        LearningMachineEngineActivityController instance = Instantiate<LearningMachineEngineActivityController>(engineActivityPrefab);
        instance.Populate(activityData, completed);

        bool isLeft = numberOfUnlockedEngines % 2 == 0;
        instance.transform.parent = activityContainer.transform;
        instance.transform.localScale = Vector3.one;
        Vector3 targetPosition = new Vector3(isLeft ? 150 : 100, activityControllerYOffset, 0f);

        activityControllerYOffset -= 375f;

        numberOfUnlockedEngines++;

        GameObject pipes = null;

        if (numberOfUnlockedEngines < totalNumberOfEngines)
        {
            // A left card shows its right pipes and a right card its left pipes.
            pipes = isLeft ? instance.rightPipes : instance.leftPipes;
        }

        instance.TweenIn(targetPosition, pipes, delay);

        engines.Add(instance);
        // Enabled once there is at least one card to scroll.
        scrollview.enabled = true;
    }

    /// <summary>
    /// True once OpenActivity has opened any activity of this type, tracked in PlayerPrefs.
    /// </summary>
    public static bool HasEverOpenedActivity(ActivityType activityType)
    {
        return PlayerPrefs.GetInt($"Analytics.RA.Activity.HasOpened.{activityType}", 0) != 0;
    }

    /// <summary>
    /// Tool cards stack downward 200 units apart, keeping the prefab's x position; a later activity
    /// whose key is already present adds no card.
    /// </summary>
    private void CreateToolController(ActivityDefinition activity)
    {
        if (!LearningMachineTools.ContainsKey((ToolType)activity.ActivityType))
        {
            LearningMachineToolController instance = Instantiate<LearningMachineToolController>(toolPrefab);
            instance.Populate(activity);
            instance.transform.parent = toolsContainer.transform;
            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = new Vector3(instance.transform.localPosition.x, toolControllerYOffset, 0f);

            toolControllerYOffset -= 200f;

            LearningMachineTools.Add((ToolType)activity.ActivityType, instance);
        }
    }

    /// <summary>
    /// Reachable from the component's context menu in the Unity editor; requests the next
    /// activities with no completed key.
    /// </summary>
    [ContextMenu("Unlock next activity")]
    private void DebugUnlockNextActivity()
    {
        UnlockNextActivity();
    }

    /// <summary>
    /// Does nothing without a full current activity, and an already complete one is only cleared,
    /// so rewards are not granted twice through this path. Comparison and fiction engines close
    /// their panels, and a workbook skips the rewards panel. A theme machine neither unlocks the
    /// next activity nor clears the current one. Any other type, ActionLearning included, throws
    /// before rewards are given.
    /// </summary>
    public void CompleteCurrentActivity()
    {
        if(this.currentActivity == null || currentActivity.ActivityDefinition == null || currentActivity.UserActivity == null)
        {
            return;
        }

        if (this.currentActivity.UserActivity.IsComplete)
        {
            this.currentActivity = null;
            return;
        }

        // Captured now because currentActivity may be cleared before the rewards panel invokes its
        // callback.
        string completedActivityKey = currentActivity.ActivityDefinition.Key;
        bool showCompletePanel = true;
        bool unlockNext = true;
        bool nullActivity = true;

        switch (currentActivity.ActivityDefinition.ActivityType)
        {
            case ActivityType.ComparisonEngine:
                if (ComparisonEnginePanel != null)
                {
                    ComparisonEnginePanel.Hide();
                }
                break;

            case ActivityType.Workbook:
                showCompletePanel = false;
                break;

            case ActivityType.FictionEngine:
                if (currentActivityPanel != null)
                {
                    currentActivityPanel.Hide();
                }
                break;

            case ActivityType.ThemeMachine:
                unlockNext = false;
                nullActivity = false;
                break;

            default:
                throw new NotSupportedException();
        }

        // Rewards are granted whether or not the complete panel is shown.
        Item.ItemManager.Instance.AddPackage(currentActivity.ActivityDefinition.Rewards);

        // Unlocking waits for the complete panel to invoke its callback, so a workbook, which
        // shows no panel, unlocks nothing here.
        if (showCompletePanel)
        {
            ActivityCompletePanel panel = UIGamePanelManager.Instance.Show<ActivityCompletePanel>(false);
            panel.Populate(currentActivity.ActivityDefinition.Rewards, () => 
            {
                if (unlockNext)
                {
                    UnlockNextActivity(completedActivityKey);
                }
            });
        }

        // The local record is marked complete before the server is told; a failed server call is
        // only logged.
        currentActivity.UserActivity.MarkAsComplete();

        string chapterKey = chapterData.ChapterDefinition.Key;
        ActivityType activityType = currentActivity.ActivityDefinition.ActivityType;
        // First-completion events fire once per activity type, tracked in PlayerPrefs.
        if (!HasEverCompletedActivity(activityType))
        {
            Log.TrackEvent("RAActivityFirstComplete", new Plist
            {
                { "type", activityType }
            });
            Log.TrackGA($"RA:Activity:CompleteEver:{activityType}");
            PlayerPrefs.SetInt($"Analytics.RA.Activity.HasCompleted.{activityType}", 1);
        }

        Log.TrackEvent("RAActivityComplete", new Plist
        {
            { "chapter", chapterKey },
            { "type", activityType },
            { "key", completedActivityKey }
        });
        Log.TrackGA($"RA:Activity:Complete:{chapterKey}:{activityType}:{completedActivityKey}");

        TAExtensionRequestUtility.UpdateRAUserActivity(Singleton<GameCore>.Instance.SmartFox, r =>
        {
            if (!r)
            {
                Debug.LogError($"[RA] Failed to tell server that activity {this.currentActivity.ActivityDefinition.Key} is complete");
            }

        }, currentActivity.UserActivity);

        // The matching card, found by activity key, switches to its completed look; the search
        // stops at the first match.
        for (int i = 0; i < engines.Count; i++)
        {
            if (engines[i].Activity.ActivityDefinition.Key == this.currentActivity.ActivityDefinition.Key)
            {
                engines[i].SetComplete();
                break;
            }
        }

        // A theme machine stays the current activity after completion.
        if (nullActivity)
        {
            currentActivity = null;
        }
    }

    public static bool HasEverCompletedActivity(ActivityType activityType)
    {
        return PlayerPrefs.GetInt($"Analytics.RA.Activity.HasCompleted.{activityType}", 0) != 0;
    }

    /// <summary>
    /// Asks the server which activities follow the given completed key in this chapter. For each
    /// non-null result it creates a card, plus a tool card when the activity has a tool. Delays
    /// restart at 0 for each reply and grow by 0.75 seconds per card created. The callback gets
    /// true when a list came back, even an empty one, and false for null.
    /// </summary>
    public void UnlockNextActivity(string completedActivityKey = "", Action<bool> callback = null)
    {
        Debug.Log("[RA] Call to unlock next activity");

        TAExtensionRequestUtility.GetNextRAActivities(Singleton<GameCore>.Instance.SmartFox, result =>
        {
            if (result != null)
            {
                float delay = 0f;

                foreach (ActivityData activityData in result)
                {
                    if (activityData != null)
                    {
                        Debug.Log($"[RA] GetNextRAActivity, unlocked {activityData.ActivityDefinition.ActivityType}");

                        CreateActivityController(activityData, false, delay);

                        if (activityData.ActivityDefinition.ToolType != ToolType.None)
                        {
                            CreateToolController(activityData.ActivityDefinition);
                        }
                        
                        delay += 0.75f;
                    }
                }
            }
            else
            {
                Debug.Log("[RA] GetNextRAActivity returned null");
            }

            if (callback != null)
            {
                callback(result != null);
            }

        }, completedActivityKey, chapterData.ChapterDefinition);
    }
    #endregion

    #region Start Activity
    /// <summary>
    /// Ignored while currentActivityPanel is set, so only one activity panel opens at a time. A
    /// workbook opens its URL externally and sets no panel, so the machine stays visible and no
    /// OnHide hook is attached, though it still becomes current and is logged.
    /// </summary>
    public void OpenActivity(ActivityData activityData)
    {
        if (currentActivityPanel != null)
        {
            return;
        }

        switch (activityData.ActivityDefinition.ActivityType)
        {
            case ActivityType.ComparisonEngine:
                {
                    // The comparison panel opens only while ComparisonEnginePanel is null;
                    // otherwise no panel opens but the activity is still made current.
                    if (ComparisonEnginePanel == null)
                    {
                        ComparisonEnginePanel = UIGamePanelManager.Instance.Show<ComparisonEnginePanelController>(false);
                        ComparisonEnginePanel.ShowEngine(activityData);
                        currentActivityPanel = ComparisonEnginePanel;
                   }
                }
                break;

            case ActivityType.Workbook:
                if (activityData.ActivityDefinition is WorkbookDefinition)
                {
                    Application.OpenURL((activityData.ActivityDefinition as WorkbookDefinition).Url);
                }
                break;

            case ActivityType.ActionLearning:
                currentActivityPanel = UIGamePanelManager.Instance.Show<ActionLearningPanel>(false);
                currentActivityPanel.panel.depth = 101;
                break;

            case ActivityType.FictionEngine:
                FictionEnginePanel panel = UIGamePanelManager.Instance.Show<FictionEnginePanel>(false);
                panel.SetCompletedState(activityData.UserActivity.IsComplete);
                FictionEngineDefinition fictionEngineDef = (activityData.ActivityDefinition as FictionEngineDefinition);
                panel.ShowEngine(fictionEngineDef.fictionData);
                currentActivityPanel = panel;
                break;

            case ActivityType.ThemeMachine:
                {
                    ThemeMachineController themeController = UIGamePanelManager.Instance.Show<ThemeMachineController>(false);
                    themeController.ShowEngine(activityData);
                    currentActivityPanel = themeController;
                }
                break;
            default:
                {
                    throw new NotSupportedException();
                }
        }

        currentActivity = activityData;

        string chapterKey = chapterData.ChapterDefinition.Key;
        ActivityType activityType = activityData.ActivityDefinition.ActivityType;
        string activityKey = activityData.ActivityDefinition.Key;

        if (!HasEverOpenedActivity(activityType))
        {
            Log.TrackEvent("RAActivityFirstStart", new Plist
            {
                { "type", activityType }
            });
            Log.TrackGA($"RA:Activity:OpenEver:{activityType}");
            PlayerPrefs.SetInt($"Analytics.RA.Activity.HasOpened.{activityType}", 1);
        }

        Log.TrackEvent("RAActivityStartSession", new Plist
        {
            { "chapter", chapterKey },
            { "type", activityType },
            { "key", activityKey }
        });
        Log.TrackGA($"RA:Activity:StartSession:{chapterKey}:{activityType}:{activityKey}");
        lastTimeActivityStart = Time.realtimeSinceStartup;

        // While an activity panel is up, the machine's scroll view, dragger and tools are hidden;
        // OnAcitivtyHide restores them.
        if (currentActivityPanel != null)
        {
            scrollviewDragger.enabled = false;
            scrollview.gameObject.SetActive(false);
            toolsContainer.gameObject.SetActive(false);
            currentActivityPanel.OnHide = OnAcitivtyHide;
        }
    }

    /// <summary>
    /// End-session analytics are sent only when the current activity is complete, so leaving an
    /// unfinished one logs nothing. The scroll view, dragger and tools are restored in every case.
    /// </summary>
    private void OnAcitivtyHide()
    {
        if (currentActivity != null && currentActivity.UserActivity.IsComplete)
        {
            string chapterKey = chapterData.ChapterDefinition.Key;
            ActivityType activityType = currentActivity.ActivityDefinition.ActivityType;
            string activityKey = currentActivity.ActivityDefinition.Key;
            float length = Time.realtimeSinceStartup - lastTimeActivityStart;
            Log.TrackEvent("RAActivityEndSession", new Plist
            {
                { "chapter", chapterKey },
                { "type", activityType },
                { "key", activityKey },
                { "length", length } // Seconds
            });
            Log.TrackGA($"RA:Activity:EndSession:{chapterKey}:{activityType}:{activityKey}", length);
        }

        scrollviewDragger.enabled = true;
        scrollview.gameObject.SetActive(true);
        toolsContainer.gameObject.SetActive(true);
    }
    #endregion

    #region Utils
    /// <summary>
    /// Plays the open sound 0.3 seconds after Show.
    /// </summary>
    private IEnumerator PlayShowSound()
    {
        yield return new WaitForSeconds(0.3f);
        AudioService.Instance.SFX.PlaySound("SND_UI_RA_ThemeMachine-QuestionIn", transform, 0.75f);
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the children stay under the parent
    /// while the loop walks them.
    /// </summary>
    void DestroyChildren(Transform parent)
    {
        foreach (Transform child in parent)
        {
            Destroy(child.gameObject);
        }
    }
    #endregion
}
}
#endregion
