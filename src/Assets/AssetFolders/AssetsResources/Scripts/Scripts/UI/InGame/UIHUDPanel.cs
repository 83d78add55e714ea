/*
 * Drives the in-game HUD: it maps each HUDElement key to a widget, tracks which keys are enabled,
 * and shows or hides widgets to match the current HUDMode. Enabled flags start false for every
 * key. They become true when GameCore raises a mechanic-unlocked event, and they are recomputed
 * from GameCore and the quest manager whenever the panel is shown. Setting Mode runs the matching
 * per-mode routine, which calls ShowElement or HideElement per key and sets inventory filters and
 * name-tag visibility. In Explorable mode, Update polls the main quest and the active side quests
 * each frame and reacts to pending quest updates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIHUDPanel : UIGamePanel
{
    public UnityEngine.GameObject InventoryBar;
    public UnityEngine.GameObject Communicator;
    public UnityEngine.GameObject EmoteButtons;
    public UnityEngine.GameObject Aether;
    public UnityEngine.GameObject Cogs;
    public UnityEngine.GameObject FeedbackIcon;
    public UnityEngine.GameObject MenuButton;
    public UnityEngine.GameObject MapButton;
    public UnityEngine.GameObject CraftingButton;
    public UnityEngine.GameObject WardrobeButton;
    public UnityEngine.GameObject SettingsButton;
    public UnityEngine.GameObject Acadamy;

    public UICommunicator UICommunicator;
    public UIInventoryBarController UIInventory;

    public UIAetherMeter UIAetherMeter;
    public UIRPBar UIRPBar;
    public UIHUDElement UIMenuButton;
    public UIHUDElement UIFeedbackButton;

    public LevelTransitionController UILevelTransitionController;
    public UIHUDElement UILevelTransition;
    public UIHUDElement UIAcadamyButton;
    public UIHUDElement UIMapButton;
    public UIHUDElement UIWardrobeButton;
    public UIHUDElement UICraftingButton;
    public UIHUDElement UISettingsButton;
    public UIHUDElement UIEmoteButton;
    public UIHUDElement UIChatButton;
    public UIHUDElement UIChatBox;
    public TutorialManager UITutorial;

    public UILabel FeedbackLabel;
    public UIQuestHUDPopup UIQuestIcons;
    public GameObject NameTagsParent;

    /// <summary>
    /// Widget per key, filled in InitDict. MenuItems and FeedbackButton both point at
    /// UIFeedbackButton, so showing or hiding either affects the same widget. A key not added
    /// there, None included, throws KeyNotFoundException when indexed.
    /// </summary>
    private Dictionary<HUDElement, UIHUDElement> elements;
    /// <summary>
    /// Enabled flag per key. It holds every HUDElement value, so indexing by a defined key never
    /// misses, but each key starts false until UpdateEnabled or an unlock event sets it.
    /// </summary>
    private Dictionary<HUDElement, bool> elementsEnabled;
    private HUDMode _Mode;

    public bool IsShowing { get; private set; }
    public HUDMode Mode {
        get {
            return _Mode;
        }
        // Assigning a mode, even the current one, reapplies its routine and then clears the aether
        // target override on the HUD reached through UIGamePanelManager rather than on this.
        set {
            _Mode = value;
            UpdateModeElements();
            UIGamePanelManager.Instance.TheHUD.UIAetherMeter.OverrideAetherTarget(false);
        }
    }

    /// <summary>
    /// One-shot inspector switches: Update acts on DebugElem when either is true and then resets
    /// both to false.
    /// </summary>
    public bool DebugShow;
    public bool DebugHide;
    public HUDElement DebugElem;

    /// <summary>
    /// Subscribes to unlock events for the panel's lifetime, and OnDestroy removes the handler
    /// again.
    /// </summary>
    private void Awake()
    {
        GameCore.Instance.MechanicUnlockedEvent.Subscribe(OnMechanicUnlocked);
        this.InitDict();
    }

    private void OnDestroy()
    {
        // The unsubscribe is skipped when GameCore is not created, so teardown does not touch a
        // missing instance.
        if (GameCore.IsCreated)
        {
            GameCore.Instance.MechanicUnlockedEvent.Unsubscribe(OnMechanicUnlocked);
        }
    }

    private void InitDict()
    {
        this.elements = new Dictionary<HUDElement, UIHUDElement>();
        this.elements.Add(HUDElement.Communicator, UICommunicator);
        this.elements.Add(HUDElement.MenuButton, UIMenuButton);
        this.elements.Add(HUDElement.InventoryBar, UIInventory);
        this.elements.Add(HUDElement.Aether, UIAetherMeter);
        this.elements.Add(HUDElement.RP, UIRPBar);
        this.elements.Add(HUDElement.LevelTransitionCount, UILevelTransition);
        this.elements.Add(HUDElement.QuestIcons, UIQuestIcons);
        this.elements.Add(HUDElement.Acadamy, UIAcadamyButton);
        this.elements.Add(HUDElement.Crafting, UICraftingButton);
        this.elements.Add(HUDElement.Wardrobe, UIWardrobeButton);
        this.elements.Add(HUDElement.Map, UIMapButton);
        this.elements.Add(HUDElement.Settings, UISettingsButton);
        this.elements.Add(HUDElement.MenuItems, UIFeedbackButton);
        this.elements.Add(HUDElement.FeedbackButton, UIFeedbackButton);

        this.elements.Add(HUDElement.EmoteButton, UIEmoteButton);
        this.elements.Add(HUDElement.ChatButton, UIChatButton);
        this.elements.Add(HUDElement.ChatBox, UIChatBox);

        elementsEnabled = new Dictionary<HUDElement, bool>();
        // Seeds every enum value, None included, with false, so any defined key can later be
        // indexed in elementsEnabled.
        foreach (HUDElement elem in System.Enum.GetValues(typeof(HUDElement)))
        {
            this.elementsEnabled.Add(elem, false);
        }
    }

    /// <summary>
    /// Maps an unlocked mechanic to its HUD key, and any mechanic not listed gives None.
    /// CodeRedemption maps to the Settings key.
    /// </summary>
    static HUDElement MechanicToElement(GameMechanic gameMechanic)
    {
        switch (gameMechanic)
        {
            case GameMechanic.Aether:
                return HUDElement.Aether;
            case GameMechanic.Telegraph:
                return HUDElement.Communicator;
            case GameMechanic.Academy:
                return HUDElement.Acadamy;
            case GameMechanic.Map:
                return HUDElement.Map;
            case GameMechanic.Wardrobe:
                return HUDElement.Wardrobe;
            case GameMechanic.Crafting:
                return HUDElement.Crafting;
            case GameMechanic.CodeRedemption:
                return HUDElement.Settings;
            case GameMechanic.RP:
                return HUDElement.RP;
        }
        return HUDElement.None;
    }

    /// <summary>
    /// Marks the key enabled and shows it at once, whatever the current Mode is. For Acadamy,
    /// Wardrobe, Settings and RP, ShowElement returns early, so only the flag changes.
    /// </summary>
    private void OnMechanicUnlocked(GameMechanic gm)
    {
        HUDElement hudElt = MechanicToElement(gm);
        if (hudElt == HUDElement.None)
        {
            return;
        }
        elementsEnabled[hudElt] = true;
        this.ShowElement(hudElt);
    }

    /// <summary>
    /// Recomputes the flags from current game state. Map, Settings and LevelTransitionCount are not
    /// set here, so they keep what unlock events left, which is false otherwise. Example: with
    /// Telegraph enabled but no active quests, Communicator becomes true and QuestIcons false.
    /// </summary>
    private void UpdateEnabled()
    {
        this.elementsEnabled[HUDElement.InventoryBar] = true;
        this.elementsEnabled[HUDElement.EmoteButton] = true;
        this.elementsEnabled[HUDElement.ChatButton] = true;
        this.elementsEnabled[HUDElement.ChatBox] = true;
        this.elementsEnabled[HUDElement.Wardrobe] = true;
        this.elementsEnabled[HUDElement.FeedbackButton] = GameCore.Instance.IsVerified();
        this.elementsEnabled[HUDElement.MenuButton] = true;
        this.elementsEnabled[HUDElement.MenuItems] = true;
        this.elementsEnabled[HUDElement.QuestIcons] = GameCore.Instance.IsMechanicEnabled(GameMechanic.Telegraph) && QuestSystem.QuestManager.Instance.HasActiveQuests;
        this.elementsEnabled[HUDElement.Aether] = GameCore.Instance.IsMechanicEnabled(GameMechanic.Aether);
        this.elementsEnabled[HUDElement.RP] = GameCore.Instance.IsMechanicEnabled(GameMechanic.RP);
        this.elementsEnabled[HUDElement.Communicator] = GameCore.Instance.IsMechanicEnabled(GameMechanic.Telegraph);
        this.elementsEnabled[HUDElement.Acadamy] = GameCore.Instance.IsMechanicEnabled(GameMechanic.Academy);
        this.elementsEnabled[HUDElement.Crafting] = GameCore.Instance.IsMechanicEnabled(GameMechanic.Crafting);
    }

    /// <summary>
    /// With no label assigned this does nothing. Null or empty text hides the label, and any other
    /// text activates it and replaces its text.
    /// </summary>
    public void ShowFeedback(string text)
    {
        if (FeedbackLabel == null) {
            return;
        }

        if (!string.IsNullOrEmpty(text)) {
            if (!FeedbackLabel.gameObject.activeSelf) {
                FeedbackLabel.gameObject.SetActive(true);
            }

            FeedbackLabel.text = text;
        }
        else {
            FeedbackLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The enabled flags are recomputed before the mode is applied, so ShowElement decides from
    /// current state.
    /// </summary>
    public override void Show()
    {
        this.IsShowing = true;

        NameTagsParent.SetActive(true);

        this.UpdateEnabled();
        this.UpdateModeElements();
    }

    /// <summary>
    /// Hides a fixed set of widgets but leaves Mode unchanged, so the next Show reapplies the same
    /// mode.
    /// </summary>
    public override void Hide()
    {
        this.IsShowing = false;
        NameTagsParent.SetActive(false);
        this.HideElement(HUDElement.InventoryBar);
        this.HideElement(HUDElement.Aether);
        this.HideElement(HUDElement.RP);
        this.HideElement(HUDElement.Communicator);
        this.HideElement(HUDElement.QuestIcons);
        this.HideElement(HUDElement.MenuItems);
        this.HideElement(HUDElement.EmoteButton);
        this.HideElement(HUDElement.MenuButton);
        this.HideElement(HUDElement.ChatButton);
        this.HideElement(HUDElement.ChatBox);
    }

    /// <summary>
    /// Bypasses both the enabled flag and the skip list, and calls Show on the widget directly.
    /// </summary>
    public void DebugShowElement(HUDElement elem)
    {
        this.elements[elem].Show();
    }

    public void ShowElement(HUDElement elem)
    {
        // Acadamy, Settings, Wardrobe and RP are never shown or hidden through this method, so
        // their widgets keep whatever state they already have.
        if (elem == HUDElement.Acadamy || elem == HUDElement.Settings || elem == HUDElement.Wardrobe || elem == HUDElement.RP)
        {
            return;
        }
        // An unassigned widget is skipped. A disabled key is actively hidden rather than left
        // alone, so running this in a mode routine also closes widgets whose flag turned false.
        if (this.elements[elem] != null)
        {
            if (this.elementsEnabled[elem])
            {
                
                this.elements[elem].Show();
            }
            else
            {
                this.elements[elem].Hide();
            }
        }
    }

    /// <summary>
    /// Uses the same skip list as ShowElement but has no null or enabled check, so the widget for
    /// any other key must be assigned.
    /// </summary>
    public void HideElement(HUDElement elem)
    {
        if (elem == HUDElement.Acadamy || elem == HUDElement.Settings || elem == HUDElement.Wardrobe || elem == HUDElement.RP)
        {
            return;
        }
        this.elements[elem].Hide();
    }

    /// <summary>
    /// Flips a widget's visibility, and skipAnim selects the SkipAnim variants. This method has no
    /// skip list, so Acadamy, Settings, Wardrobe and RP can be toggled here.
    /// </summary>
    public void ToggleElement(HUDElement elem, bool skipAnim = false)
    {
        if (elem == HUDElement.None)
        {
            return;
        }
        if (this.elements[elem] != null)
        {
            // A disabled key counts as shown, so toggling it always hides. For example, with
            // enabled false and isShowing false, this calls Hide, which does nothing because the
            // widget is not showing.
            bool alreadyShown = this.elements[elem].isShowing || !this.elementsEnabled[elem];

            if (alreadyShown) {
                if (skipAnim) {
                    this.elements[elem].HideSkipAnim();
                }
                else {
                    this.elements[elem].Hide();
                }
            }
            else {
                if (skipAnim) {
                    this.elements[elem].ShowSkipAnim();
                }
                else {
                    this.elements[elem].Show();
                }
            }
        }
    }

    public void StopElement(HUDElement elem)
    {
        // Expects both the widget and its animation to be assigned.
        this.elements[elem].animation.Stop();
    }

    public void UpdateModeElements()
    {
        Debug.Log("[HUD] Updating Mode Elements: " + _Mode);
        // A mode not listed here changes no widgets, but the inventory refresh and tutorial update
        // below still run.
        switch (_Mode) {
            case HUDMode.Explorable:
                this.ShowExplorableElements();
                break;
            case HUDMode.Battle:
                this.ShowBattleElements();
                break;
            case HUDMode.Crafting:
                this.ShowCraftingElements();
                break;
            case HUDMode.ResistanceAcademy:
                this.ShowResistanceAcademyElements();
                break;
            case HUDMode.Customization:
                this.ShowCustomizationElements();
                break;
            case HUDMode.MissionBoard:
                this.ShowMissionBoardElements();
                break;
            case HUDMode.Map:
                this.ShowMapElements();
                break;
            case HUDMode.Hidden:
                this.HideAllElements();
                break;
            case HUDMode.QuestViewer:
                this.ShowQuestViewerElements();
                break;
        }

        UIInventory.RefreshItems();
        UITutorial.UpdateMode(_Mode);
    }

    public void ShowExplorableElements()
    {

        // Every key goes through ShowElement, so the enabled flags decide what appears, and
        // disabled keys are hidden.
        this.ShowElement(HUDElement.EmoteButton);
        this.ShowElement(HUDElement.Aether);
        this.ShowElement(HUDElement.RP);
        this.ShowElement(HUDElement.Communicator);
        this.ShowElement(HUDElement.MenuButton);
        this.ShowElement(HUDElement.InventoryBar);
        this.ShowElement(HUDElement.QuestIcons);
        this.ShowElement(HUDElement.MenuItems);
        this.ShowElement(HUDElement.FeedbackButton);
        this.ShowElement(HUDElement.Acadamy);

        this.ShowElement(HUDElement.Crafting);
        this.ShowElement(HUDElement.Settings);
        this.ShowElement(HUDElement.Wardrobe);

        this.ShowElement(HUDElement.ChatButton);
        this.ShowElement(HUDElement.ChatBox);

        UIInventory.SetFilters(new List<Item.ItemCategory>() { Item.ItemCategory.Useable, Item.ItemCategory.Weapon, Item.ItemCategory.Functional });
        UIInventory.RefreshItems();

        NameTagsParent.SetActive(true);
    }
        

    public void ShowCraftingElements()
    {
        // Communicator ends hidden, because the HideElement below runs after its ShowElement. The
        // RP, Settings and Wardrobe calls return at once through ShowElement's skip list.
        this.HideElement(HUDElement.EmoteButton);
        this.HideElement(HUDElement.ChatButton);
        this.HideElement(HUDElement.ChatBox);
        this.HideElement(HUDElement.Aether);
        this.ShowElement(HUDElement.RP);
        this.ShowElement(HUDElement.Communicator);
        this.ShowElement(HUDElement.Settings);
        this.ShowElement(HUDElement.Wardrobe);

        this.HideElement(HUDElement.Communicator);
        this.HideElement(HUDElement.MenuItems);
        this.HideElement(HUDElement.MenuButton);
        this.HideElement(HUDElement.FeedbackButton);
        this.HideElement(HUDElement.QuestIcons);
        this.HideElement(HUDElement.MenuItems);

        UIInventory.SetFilters(new List<Item.ItemCategory>() { Item.ItemCategory.Useable, Item.ItemCategory.Weapon, Item.ItemCategory.Functional });

        NameTagsParent.SetActive(false);
    }

    public void ShowQuestViewerElements()
    {
        // RP, Communicator and NameTagsParent keep their state, and the inventory gets an empty
        // filter list.
        this.HideElement(HUDElement.EmoteButton);
        this.HideElement(HUDElement.ChatButton);
        this.HideElement(HUDElement.ChatBox);
        this.HideElement(HUDElement.Aether);
        this.HideElement(HUDElement.InventoryBar);
        this.HideElement(HUDElement.MenuButton);
        this.HideElement(HUDElement.FeedbackButton);
        this.HideElement(HUDElement.QuestIcons);
        this.HideElement(HUDElement.MenuItems);

        UIInventory.SetFilters(new List<Item.ItemCategory>() {  });
    }

    private void ShowCustomizationElements()
    {
        // The widget steps match the crafting routine; only the inventory filter differs, limited
        // to clothes and dye packs.
        this.HideElement(HUDElement.EmoteButton);
        this.HideElement(HUDElement.ChatButton);
        this.HideElement(HUDElement.ChatBox);
        this.HideElement(HUDElement.Aether);
        this.ShowElement(HUDElement.RP);
        this.ShowElement(HUDElement.Communicator);
        this.ShowElement(HUDElement.Settings);
        this.ShowElement(HUDElement.Wardrobe);

        this.HideElement(HUDElement.Communicator);
        this.HideElement(HUDElement.MenuItems);
        this.HideElement(HUDElement.MenuButton);
        this.HideElement(HUDElement.FeedbackButton);
        this.HideElement(HUDElement.QuestIcons);
        this.HideElement(HUDElement.MenuItems);

        UIInventory.SetFilters(new List<Item.ItemCategory>() { Item.ItemCategory.Clothes, Item.ItemCategory.DyePack });

        NameTagsParent.SetActive(false);
    }

    private void ShowMapElements()
    {
        // Unlike crafting, this also hides the inventory bar and RP and passes an empty filter
        // list.
        this.HideElement(HUDElement.EmoteButton);
        this.HideElement(HUDElement.ChatButton);
        this.HideElement(HUDElement.ChatBox);
        this.HideElement(HUDElement.Aether);
        this.HideElement(HUDElement.RP);
        this.HideElement(HUDElement.Communicator);
        this.HideElement(HUDElement.InventoryBar);
        this.HideElement(HUDElement.MenuButton);
        this.HideElement(HUDElement.FeedbackButton);
        this.HideElement(HUDElement.QuestIcons);

        UIInventory.SetFilters(new List<Item.ItemCategory>());

        NameTagsParent.SetActive(false);
    }

    public void ShowResistanceAcademyElements() {
        // The RP, Acadamy, Settings and Wardrobe calls return at once through HideElement's skip
        // list.
        this.HideElement(HUDElement.EmoteButton);
        this.HideElement(HUDElement.ChatButton);
        this.HideElement(HUDElement.ChatBox);
        this.HideElement(HUDElement.Aether);
        this.HideElement(HUDElement.RP);
        this.HideElement(HUDElement.Communicator);
        this.HideElement(HUDElement.MenuButton);
        this.HideElement(HUDElement.FeedbackButton);
        this.HideElement(HUDElement.QuestIcons);
        this.HideElement(HUDElement.MenuItems);
        this.HideElement(HUDElement.Acadamy);
        this.HideElement(HUDElement.Settings);
        this.HideElement(HUDElement.Wardrobe);

        // The inventory is limited to learning keys while the academy is open.
        UIInventory.SetFilters(new List<Item.ItemCategory>() { Item.ItemCategory.LearningKey});

        NameTagsParent.SetActive(false);
    }

    public void ShowBattleElements()
    {
        // Clears the feedback label first. The inventory bar, chat button and chat box keep their
        // state, and only weapons and usables are filtered in.
        this.ShowFeedback(null);
        this.ShowElement(HUDElement.Aether);
        this.HideElement(HUDElement.RP);
        this.HideElement(HUDElement.Communicator);
        this.HideElement(HUDElement.QuestIcons);
        this.HideElement(HUDElement.MenuItems);
        this.HideElement(HUDElement.MenuButton);
        this.HideElement(HUDElement.FeedbackButton);
        this.HideElement(HUDElement.Acadamy);
        this.HideElement(HUDElement.Settings);
        this.HideElement(HUDElement.Wardrobe);
        HideElement(HUDElement.EmoteButton);

        UIInventory.SetFilters(new List<Item.ItemCategory>() { Item.ItemCategory.Weapon, Item.ItemCategory.Useable});
        NameTagsParent.SetActive(false);
    }

    private void ShowMissionBoardElements()
    {
        // No inventory filter is set in this mode, so the previous filters stay.
        this.ShowFeedback(null);
        this.HideElement(HUDElement.Aether);
        this.HideElement(HUDElement.ChatButton);
        this.HideElement(HUDElement.ChatBox);
        this.HideElement(HUDElement.RP);
        this.HideElement(HUDElement.Communicator);
        this.HideElement(HUDElement.Settings);
        this.HideElement(HUDElement.Wardrobe);
        this.HideElement(HUDElement.InventoryBar);
        this.HideElement(HUDElement.Communicator);
        this.HideElement(HUDElement.MenuItems);
        this.HideElement(HUDElement.MenuButton);
        this.HideElement(HUDElement.FeedbackButton);
        this.HideElement(HUDElement.QuestIcons);
        this.HideElement(HUDElement.MenuItems);
        this.HideElement(HUDElement.EmoteButton);

        NameTagsParent.SetActive(false);
    }

    /// <summary>
    /// Hides the same keys as the mission board routine and clears feedback, leaving the inventory
    /// filters unchanged.
    /// </summary>
    private void HideAllElements() {
        this.ShowFeedback(null);
        this.HideElement(HUDElement.Aether);
        this.HideElement(HUDElement.ChatButton);
        this.HideElement(HUDElement.ChatBox);
        this.HideElement(HUDElement.RP);
        this.HideElement(HUDElement.Communicator);
        this.HideElement(HUDElement.Settings);
        this.HideElement(HUDElement.Wardrobe);
        this.HideElement(HUDElement.InventoryBar);
        this.HideElement(HUDElement.Communicator);
        this.HideElement(HUDElement.MenuItems);
        this.HideElement(HUDElement.MenuButton);
        this.HideElement(HUDElement.FeedbackButton);
        this.HideElement(HUDElement.QuestIcons);
        this.HideElement(HUDElement.MenuItems);
        this.HideElement(HUDElement.EmoteButton);

        NameTagsParent.SetActive(false);
    }

    private void Update()
    {
        // Each debug switch fires once, because both are reset below whether or not they were set.
        if (this.DebugShow)
        {
            this.ShowElement(this.DebugElem);
        }
        if (this.DebugHide)
        {
            this.HideElement(this.DebugElem);
        }
        this.DebugShow = false;
        this.DebugHide = false;

        // Quest updates are polled every frame, but only in Explorable mode.
        if (_Mode == HUDMode.Explorable) {
            this.CheckShowQuestUpdate();
        }
    }

    public bool IsCommunicatorEnabled()
    {
        bool commEnabled;
        // elementsEnabled is seeded with every key, so this guard returns false only when the key
        // is missing.
        if (!this.elementsEnabled.TryGetValue(HUDElement.Communicator, out commEnabled))
        {
            return false;
        }
        if (!this.elementsEnabled[HUDElement.Communicator])
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Skipped while a modal is open or the communicator is disabled. The main quest is checked
    /// first and side quests follow in the order FindActiveSidequests yields them; the scan stops
    /// at the first quest whose check returns true.
    /// </summary>
    private void CheckShowQuestUpdate()
    {
        if (UIGamePanelManager.Instance.IsModalShowing())
        {
            return;
        }
        if (!this.IsCommunicatorEnabled())
        {
            return;
        }
        if (this.CheckShowQuestUpdate(QuestSystem.QuestManager.Instance.MainQuest))
        {
            return;
        }
        IEnumerable<QuestSystem.Quest> sidequests = QuestSystem.QuestManager.Instance.FindActiveSidequests();
        foreach (QuestSystem.Quest sq in sidequests)
        {
            if (this.CheckShowQuestUpdate(sq))
            {
                return;
            }
        }
    }

    private bool CheckShowQuestUpdate(QuestSystem.Quest quest)
    {
        if (quest == null)
        {
            return false;
        }
        // Returning true ends the scan for this frame, and false lets the caller go on to the next
        // quest.
        switch (quest.ToShowStatus)
        {
            // Rings the communicator and rebuilds the side quest icons. The status is then cleared
            // and passed to UpdateQuest so the ring is not repeated. It returns false, so other
            // quests are still checked.
            case QuestSystem.Quest.UpdateStatus.NewQuest:
                this.UICommunicator.Ring(quest, true);
                this.UIQuestIcons.PopulateSideQuests();
                quest.ToShowStatus = QuestSystem.Quest.UpdateStatus.None;
                QuestSystem.QuestManager.Instance.UpdateQuest(quest);
                return false;
            case QuestSystem.Quest.UpdateStatus.NewTask:
                {
                    // The status is not cleared in this branch. A missing current task is logged
                    // and skipped, and only a main quest whose current task has an initial
                    // dialogue rings the communicator.
                    QuestSystem.QuestTask currentTask = quest.CurrentTask;
                    if (currentTask == null)
                    {
                        Debug.LogError("ERROR: Users Main Quest " + quest.key + " missing current task");
                        return false;
                    }
                    if (quest.QuestType == QuestSystem.QuestType.MAIN && currentTask.initDialogue != null)
                    {
                        this.UICommunicator.Ring(quest, true);
                    }
                    this.UIQuestIcons.ShowUpdated(quest);
                    return false;
                }
            // Shows the updated marker and stops the scan, leaving ToShowStatus as it is.
            case QuestSystem.Quest.UpdateStatus.Updated:
                this.UIQuestIcons.ShowUpdated(quest);
                return true;
            case QuestSystem.Quest.UpdateStatus.Completed:
                // The status is cleared before HandIn is called.
                quest.ToShowStatus = QuestSystem.Quest.UpdateStatus.None;
                quest.HandIn(false);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Indexes elementsEnabled, which holds every HUDElement value, so any defined key returns a
    /// flag.
    /// </summary>
    public bool IsElemEnabled(HUDElement elem)
    {
        return this.elementsEnabled[elem];
    }
}
