/*
 * Singleton that creates and tracks the game's UI panels. Each panel type is found by its full
 * type name in the serialized panelPaths list, and its prefab is loaded from Resources once,
 * cached, and instantiated fresh under the UI camera on every Show. The manager tracks a current
 * modal panel, a list of non-modal panels, and a stack of hidden panels waiting their turn. Panels
 * report back through OnPanelHide, which updates the tracking, fires events and, after the hidden
 * panel's hide time, shows the next stacked panel if no modal is open. It also owns the HUD and
 * its override lock, NPC banter panels keyed by NPC, chat bubbles built from one-node XML graphs,
 * and the level-up panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using InteractionSystem.Actions;
using Action = System.Action;
using UnityEngine;

public class UIGamePanelManager : MonoBehaviour
{
    private GameEvent<UIGamePanel> onShow = new GameEvent<UIGamePanel>();
    private GameEvent<UIGamePanel> onHide = new GameEvent<UIGamePanel>();
    private GameEvent<UIGamePanelManager> onEmpty = new GameEvent<UIGamePanelManager>();

    /// <summary>
    /// Panels created inactive by AddToShowStack; they are popped last-in first-out and shown as
    /// the modal panel one at a time.
    /// </summary>
    private Stack<UIGamePanel> showStack = new Stack<UIGamePanel>();
    /// <summary>
    /// Banter panels keyed by NPC key; a later BeginBanter with the same key replaces the entry.
    /// </summary>
    private Dictionary<string, UIBanterPanel> npcDialogPanels = new Dictionary<string, UIBanterPanel>();

    public UIHUDPanel TheHUD { get; private set; }

	/// <summary>
	/// Links a full type name to a Resources path and to the rule for preloading it.
	/// </summary>
	[Serializable]
	public class PanelData
	{
		public string Type, Path;
		public PanelLoadMode LoadMode;

		public PanelData(string type, string path, PanelLoadMode loadMode = PanelLoadMode.Normal)
		{
			Type = type;
			Path = path;
			LoadMode = loadMode;
		}
	}
	/// <summary>
	/// Normal panels are never preloaded. BattleAlwaysLoaded panels are preloaded only outside
	/// explorable scenes, ExplorableAlwaysLoaded only inside them, and AlwaysLoaded in both.
	/// </summary>
	public enum PanelLoadMode
	{
		Normal, BattleAlwaysLoaded, ExplorableAlwaysLoaded, AlwaysLoaded
	}
	[SerializeField, HideInInspector]
	private List<PanelData> panelPaths;

    /// <summary>
    /// Maps a type name to its loaded prefab, not to a live instance.
    /// </summary>
    private Dictionary<string, UIGamePanel> cachedPanels;
    /// <summary>
    /// While true, ShowHUD and HideHUD do nothing; only the override methods change the HUD.
    /// </summary>
    private bool hudOverride;
    private UIGamePanel currentPanel;
    private List<UIGamePanel> nonModalPanels;
    private UIGamePanel currentPlayerChatPanel = null;

	private UICamera uiCamera;
	public UICamera theUICamera => uiCamera;
	public ISubscribableGameEvent<UIGamePanel> OnShow { get { return onShow; } }
    public ISubscribableGameEvent<UIGamePanel> OnHide { get { return onHide; } }
    public ISubscribableGameEvent<UIGamePanelManager> OnEmpty { get { return onEmpty; } }

	public static UIGamePanelManager Instance { get; private set; }
    private static GameEvent<UIGamePanelManager> onCreate = new GameEvent<UIGamePanelManager>();
    public static ISubscribableGameEvent<UIGamePanelManager> OnCreate { get { return onCreate; } }

	private static UnityEngine.Object uiPrefab;

    /// <summary>
    /// Multicast action run once when the stack is found empty, then cleared.
    /// </summary>
    private Action executeOnEmptyStack;

	/// <summary>
	/// Instantiating the prefab runs Awake, which sets Instance; onComplete runs only after the
	/// preload coroutine finishes.
	/// </summary>
	public static IEnumerator InstantiateUICoroutine(bool explorable, Action onComplete = null)
	{
		var uiObj = Resources.Load("Prefabs/UI");
		var ui = (Instantiate(uiObj) as GameObject).GetComponent<UIGamePanelManager>();
		yield return ui.StartCoroutine(ui.PreCachePanelsCoroutine(explorable));
        onComplete?.Invoke();
	}

    private void Awake()
    {
        Instance = this;

        // The name check ignores case. The object is deactivated in battle scenes, but the rest of
        // Awake still runs.
        if (gameObject.scene.name.ToUpper().Contains("BATTLE"))
            gameObject.SetActive(false);

        onCreate.Fire(this);

        if (!uiCamera)
            uiCamera = GetComponentInChildren<UICamera>();

        cachedPanels = new Dictionary<string, UIGamePanel>();
		nonModalPanels = new List<UIGamePanel>();
        // InitHUD needs uiCamera and cachedPanels, so it must come after both are set.
        InitHUD();

        // Removed in OnDestroy, guarded by StatsManager.Exists in case the stats manager is
        // already gone.
        StatsManager.Instance.LevelUpEventId.Subscribe(OnLevelUp);
    }

    private void OnDestroy()
    {
        Instance = null;

        if (StatsManager.Exists)
        {
            StatsManager.Instance.LevelUpEventId.Unsubscribe(OnLevelUp);
        }

        // Destroys the modal, non-modal and queued panels; queued panels are inactive but are
        // destroyed too.
        if (currentPanel)
            Destroy(currentPanel.gameObject);

        foreach (var panel in nonModalPanels)
        {
            if (panel)
                Destroy(panel.gameObject);
        }

        while (showStack.Count > 0)
            Destroy(showStack.Pop().gameObject);
    }

	/// <summary>
	/// Both methods copy the list, so callers never share the serialized list.
	/// </summary>
	public List<PanelData> GetPanelPaths() { return new List<PanelData>(panelPaths); }
	public void UpdatePanelPaths(List<PanelData> data) { panelPaths = new List<PanelData>(data); }

	/// <summary>
	/// The full name, including the namespace, is the key for both panelPaths and cachedPanels; a
	/// null type gives null.
	/// </summary>
	private static string GetTypeName(Type t) { return (t == null ? null : t.FullName); }
	private T InstantiatePanel<T>() where T : UIGamePanel { return InstantiatePanel(GetTypeName(typeof(T))) as T; }
	/// <summary>
	/// On a cache miss it looks up the path entry and loads the prefab. It throws if there is no
	/// entry, if the path is empty, or if the loaded prefab's full type name differs from the
	/// entry. Only a successful load is cached.
	/// </summary>
	private UIGamePanel LoadPanelPrefab(string typeName)
	{
		UIGamePanel panel;
		if(cachedPanels.TryGetValue(typeName, out panel))
			return panel;
		var pathData = panelPaths.Find(p => p.Type == typeName);
		if(pathData == null || string.IsNullOrEmpty(pathData.Path))
			throw new NullReferenceException("[UI] Could not instantiate " + typeName + " prefab, needs to be set in " + GetType().Name + " inspector");
		panel = Resources.Load<UIGamePanel>(pathData.Path);
		if(!panel || GetTypeName(panel.GetType()) != pathData.Type)
			throw new NullReferenceException("[UI] Could not load " + typeName + " prefab from resources path \"" + pathData.Path + "\", either doesn't exist or is wrong panel type");
		cachedPanels[typeName] = panel;
		return panel;
	}
	private UIGamePanel InstantiatePanel(string typeName)
	{
		// The prefab is shared, but every call creates a new instance.
		var panel = Instantiate(LoadPanelPrefab(typeName));
		if(!panel)
			throw new NullReferenceException("[UI] Could not instantiate " + typeName + " instance, prefab might not be a game panel");
		uiCamera.transform.AddChild(panel.transform, true);
		return panel;
	}
	/// <summary>
	/// Instantiates each preloadable panel once, waits three frames, then destroys the instances,
	/// keeping only the prefabs in cachedPanels. The ContainsKey check skips types already cached,
	/// such as the HUD loaded in Awake or a type listed twice in panelPaths.
	/// </summary>
	private IEnumerator PreCachePanelsCoroutine(bool explorable)
	{
		var instantiated = new List<UIGamePanel>();
		foreach(var data in panelPaths)
		{
			bool shouldLoad = false;
			switch(data.LoadMode)
			{
				case PanelLoadMode.BattleAlwaysLoaded: shouldLoad = !explorable; break;
				case PanelLoadMode.ExplorableAlwaysLoaded: shouldLoad = explorable; break;
				case PanelLoadMode.AlwaysLoaded: shouldLoad = true; break;
			}
			if(shouldLoad && !cachedPanels.ContainsKey(data.Type))
				instantiated.Add(InstantiatePanel(data.Type));
		}
		yield return null;
		yield return null;
		yield return null;
		foreach(var panel in instantiated)
			Destroy(panel.gameObject);
	}

	/// <summary>
	/// Destroys the object held by Instance, which may not be this one.
	/// </summary>
	public void Cleanup()
    {
		if (Instance)
        {
            Destroy(Instance.gameObject);
            Instance = null;
        }
    }

    /// <summary>
    /// With modal true it returns currentPanel only if it is a T, else null. Otherwise it returns
    /// the first non-modal panel that is a T, subclasses included. The Type overload matches exact
    /// types only.
    /// </summary>
    public T GetPanel<T>(bool modal = false) where T : UIGamePanel
    {
        if (modal)
        {
			return currentPanel as T;
        }
		return nonModalPanels.Find(p => p is T) as T;
    }

    public UIGamePanel GetPanel(Type type, bool modal = false)
    {
        if (modal)
        {
            return currentPanel;
        }
        return nonModalPanels.Find(p => p.GetType() == type);
    }

    /// <summary>
    /// Looks for the exact type in both the modal slot and the list, and hides it if found;
    /// otherwise it shows a new one.
    /// </summary>
    public void Toggle(Type type, bool modal = false)
    {
        if (IsPanelShowing(type))
        {
            Hide(type);
            return;
        }
        else
        {
            Show(type, modal);
        }
    }

    public T Show<T>(bool modal = false) where T : UIGamePanel
    {
        return Show(typeof(T), modal) as T;
    }

    /// <summary>
    /// Always creates a new instance, even if one of this type is already showing. For a modal, the
    /// old modal is asked to hide before currentPanel is replaced.
    /// </summary>
    public UIGamePanel Show(Type type, bool modal = false)
    {
        if (type == null)
        {
            return null;
        }
		var typeName = GetTypeName(type);
        Debug.Log("[UI] Showing panel of type " + typeName + " modal=" + modal);

        UIGamePanel panel = InstantiatePanel(typeName);
        
        if (modal)
        {
            if (IsModalShowing())
                HideModal();

            currentPanel = panel;
            panel.IsNonModal = false;
        }
        else
        {
            nonModalPanels.Add(panel);
            panel.IsNonModal = true;
        }

        // IsNonModal is set before Show, so OnPanelHide later knows which collection to remove the
        // panel from.
        panel.Show();
        onShow.Fire(panel);
        return panel;
    }

    public bool IsModalShowing()
    {
        return currentPanel != null;
    }

    /// <summary>
    /// The HUD is never added to currentPanel or nonModalPanels, so it never counts here.
    /// </summary>
    public bool IsPanelShowing()
    {
        return IsModalShowing() || nonModalPanels.Count > 0;
    }

    public bool IsNotificationOrConfirmationPanelShowing()
    {
        return IsPanelShowing<GenericNotificationPanel>() || IsPanelShowing<GenericConfirmationPanel>();
    }

    public bool IsPanelShowing<T>()
    {
        return IsPanelShowing(typeof(T));
    }

    /// <summary>
    /// Matches exact types only; a subclass of type does not count.
    /// </summary>
    public bool IsPanelShowing(Type type)
    {
        if (IsModalShowing() && currentPanel.GetType() == type)
        {
            return true;
        }
        if (nonModalPanels.Exists(p => p.GetType() == type))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The exclusion applies only to non-modal panels, and the modal is always hidden. The loop
    /// walks a copy, so nonModalPanels can change while panels hide.
    /// </summary>
    public void HideAll(Type exclusionType = null)
    {
        HideModal();
        foreach (UIGamePanel activePanel in new List<UIGamePanel>(nonModalPanels))
        {
            if (activePanel != null)
            {
                if (activePanel.GetType() != exclusionType)
                {
                    activePanel.Hide();
                }
            }
        }
    }

    public void Hide<T>() where T : UIGamePanel
    {
        T panel = currentPanel as T;
        if (!panel)
			panel = nonModalPanels.Find(p => p is T) as T;

        if (panel)
            panel.Hide();
    }

    public void Hide(Type type)
    {
        // The modal slot matches subclasses through IsInstanceOfType, while GetPanel matches
        // non-modal panels by exact type. A null currentPanel never matches.
        UIGamePanel panel = type.IsInstanceOfType(currentPanel) ? currentPanel : null;
        if (!panel)
            panel = GetPanel(type);
        if (panel)
            panel.Hide();
    }

    public void HideModal()
    {
        if (IsModalShowing())
            currentPanel.Hide();
    }

    /// <summary>
    /// Removes the panel from tracking and fires onEmpty if nothing is left, then onHide. The next
    /// stacked panel waits the panel's hide time plus 0.4 s, so a hide time of 0.5 s gives 0.9 s.
    /// </summary>
    public void OnPanelHide(UIGamePanel panel)
    {
        if (!panel)
            throw new ArgumentNullException();

        if (panel.IsNonModal)
        {
            if (!nonModalPanels.Remove(panel))
                Debug.LogWarning("[UI] Hiding panel of type " + panel + " that wasn't showing");
        }
        else if (panel == currentPanel)
        {
            currentPanel = null;
        }

        if (!IsPanelShowing() && onEmpty != null)
        {
            onEmpty.Fire(this);
        }

        onHide.Fire(panel);

        StartCoroutine(ShowNextInStackCoroutine(panel.CalculateTimeToHide() + 0.4f));
    }

    /// <summary>
    /// The panel is returned inactive, so the caller can fill it before its turn; the last panel
    /// pushed is shown first.
    /// </summary>
    public T AddToShowStack<T>() where T : UIGamePanel
    {
		var typeName = GetTypeName(typeof(T));
        Debug.Log("[UI] Adding to show stack panel of type " + typeName);
		T panel = InstantiatePanel<T>();
        panel.gameObject.SetActive(false);
        showStack.Push(panel);
        return panel;
    }
    public UIGamePanel AddToShowStack(System.Type type)
    {
		var typeName = GetTypeName(type);
		Debug.Log("[UI] Adding to show stack panel of type " + typeName);
		UIGamePanel panel = InstantiatePanel(typeName);
        panel.gameObject.SetActive(false);
        showStack.Push(panel);
        return panel;
    }

    /// <summary>
    /// When the stack is empty, it runs the queued actions once, clears them and fires onEmpty.
    /// Otherwise the popped panel becomes the modal panel without changing its IsNonModal flag. A
    /// destroyed entry returns null without trying the next one.
    /// </summary>
    public UIGamePanel TryToShowNextInStack()
    {
        if (showStack.Any() == false)
        {
            executeOnEmptyStack?.Invoke();
            executeOnEmptyStack = null;

            if (onEmpty != null) onEmpty.Fire(this);
            return null;
        }
        
        UIGamePanel panel = showStack.Pop();
        if (!panel)
            return null;

        currentPanel = panel;
        panel.Show();
        return panel;
    }

    public void ExecuteWhenStackIsEmpty(Action action)
    {
        // Null is ignored; other actions add up until the stack is next found empty.
        if (action == null) return;
        executeOnEmptyStack += action;
    }

    IEnumerator ShowNextInStackCoroutine(float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        
        // If a modal opened during the delay, nothing is shown; the stack waits until that modal
        // hides and schedules this check again.
        if (currentPanel == null)
        {
            TryToShowNextInStack();
        }
    }

    /// <summary>
    /// The HUD is instantiated directly and kept out of the modal and non-modal tracking.
    /// </summary>
    void InitHUD()
    {
        TheHUD = InstantiatePanel<UIHUDPanel>();
        TheHUD.UIQuestIcons.PopulateSideQuests();
        hudOverride = false;
        TheHUD.Show();
    }

    public void ShowHUD()
    {
        if (!hudOverride)
        {
            TheHUD.Show();
        }
    }

    public void HideHUD()
    {
        if (!hudOverride)
        {
            TheHUD.Hide();
        }
    }

    public void ShowHUDOverride()
    {
        // Logs an error when called outside override mode but still clears the lock and shows the
        // HUD.
        if (!hudOverride)
        {
            Debug.LogError("HUD Lock Override Show called when not in override mode... DON'T DO THIS!!!!!");
        }

        Debug.LogWarning("HUD Unlock Override Hide");
        hudOverride = false;
        TheHUD.Show();
    }

    public void HideHUDOverride()
    {
        // Logs an error if the lock is already on, then hides the HUD and sets the lock.
        if (hudOverride)
        {
            Debug.LogError("HUD Lock Override Hide called when already in override mode... DON'T DO THIS!!!!!", this);
        }

        TheHUD.Hide();
        hudOverride = true;
        Debug.LogWarning("HUD Lock Override Hide");
    }

    /// <summary>
    /// Returns true only when the stored panel still exists and its dialog type is one of the
    /// enabled kinds.
    /// </summary>
    public bool IsNpcInDialog(string npcKey, bool foregroundDialog = true, bool backgroundDialog = true)
    {
        if(!string.IsNullOrEmpty(npcKey) && npcDialogPanels.ContainsKey(npcKey))
        {
            UIBanterPanel panel = npcDialogPanels[npcKey];
            if(panel != null)
            {
                if (panel.DialogType == UIDialog.DialogType.Foreground && foregroundDialog)
                    return true;
                if (panel.DialogType == UIDialog.DialogType.Background && backgroundDialog)
                    return true;
            }
            return false;
        }
        return false;
    }

    public UIDialogPanel BeginDialog(CutsceneCameraSettings camSettings, BeldaRel.ExecutionGraph graph, float autoCompleteTime = 0)
    {
        UIDialogPanel panel = Show<UIDialogPanel>(true);
        panel.BeginDialog(camSettings, graph, autoCompleteTime);
        return panel;
    }

    public UIBanterPanel BeginBanter(BeldaRel.ExecutionGraph graph, Transform actor, VisualAvatar avatar, UIDialog.DialogType dialogType, string npcKey = "", DialogOptions options = null)
    {
        // Foreground banter is shown as modal and background banter as non-modal; a non-empty
        // npcKey registers the panel for the lookups below.
        UIBanterPanel panel = Show<UIBanterPanel>(dialogType == UIDialog.DialogType.Foreground);
        panel.BeginDialog(graph, actor, avatar, dialogType, options);
        if (!string.IsNullOrEmpty(npcKey))
            npcDialogPanels[npcKey] = panel;

        return panel;
    }

    public UIBanterPanel BeginBanter(BeldaRel.ExecutionGraph graph, Transform actor, UIDialog.DialogType dialogType, DialogOptions options = null)
    {
        UIBanterPanel panel = Show<UIBanterPanel>(dialogType == UIDialog.DialogType.Foreground);
        panel.BeginDialog(graph, actor, null, dialogType, options);

        return panel;
    }

    public void EndNPCDialog(string npcKey)
    {
        if(npcDialogPanels.ContainsKey(npcKey) && npcDialogPanels[npcKey] != null)
        {
            UIBanterPanel banter = npcDialogPanels[npcKey];
            // If the next node ends the graph, the dialog is advanced to that node rather than
            // ended directly.
            if (banter.dialogUI != null && banter.dialogGraph != null && banter.dialogUI.NextNodeIsEnd())
                banter.dialogUI.Next();
            else
                banter.EndDialog();
        }
    }

    public void HideAllDialog()
    {
        foreach(var panel in npcDialogPanels.Values)
        {
            panel.Hide();
        }
    }

    /// <summary>
    /// Advances only the banter panels whose next node ends their graph; the others are left as
    /// they are.
    /// </summary>
    public void AdvanceAllDialog()
    {
        foreach(UIGamePanel panel in npcDialogPanels.Values)
        {
            if(panel is UIBanterPanel)
            {
                UIBanterPanel banter = (UIBanterPanel)panel;
                if (banter != null && banter.dialogUI != null && banter.dialogGraph != null && banter.dialogUI.NextNodeIsEnd())
                   banter.dialogUI.Next();
            }
            else if(panel is UIDialogPanel)
            {
                throw new Exception("Panel was a dialogue panel not a banter panel.");
            }
        }
    }

    public UIBanterPanel SpawnChatBubble(string text, VisualAvatar actor, DialogOptions options, string phraseType = "")
    {
        // The text and phrase type are XML-escaped, so characters such as < or & in chat can't
        // break the one-node graph. The phrase type becomes the node's emotion.
        XMLNode node = Xml.XMLNodeHandler.convert(
                    string.Format(@"<exg name='example1' >
                      <node id='0' type='Dialogue' emotion='{0}'>
                        <text> {1} </text>
                      </node> 
                    </exg>", SecurityElement.Escape(phraseType), SecurityElement.Escape(text)));

        BeldaRel.ExecutionGraph graph = new BeldaRel.ExecutionGraph();
        graph.FromXML(node);

        UIBanterPanel banter = Show<UIBanterPanel>(false);
        banter.BeginDialog(graph, actor.transform, actor, UIDialog.DialogType.Background, options);

        return banter;
    }

    /// <summary>
    /// Creates the bubble without Show, so it is not added to the modal or non-modal tracking and
    /// onShow does not fire. Only the latest bubble is kept in currentPlayerChatPanel, and the
    /// speech point falls back to the actor's transform.
    /// </summary>
    public void PlayerChatBubble(string text, BasePlayer actor, DialogOptions.Originator originator)
    {
        if(actor == null)
        {
            Debug.Log("[AVA.CHAT] avatar does not exist. Returning.");
            return;
        }

        XMLNode node = Xml.XMLNodeHandler.convert(
                    string.Format(@"<exg name='example1' >
					  <node id='0' type='Dialogue'>
						<text> {0} </text>
					  </node> 
					</exg>", SecurityElement.Escape(text)));

        BeldaRel.ExecutionGraph graph = new BeldaRel.ExecutionGraph();
        graph.FromXML(node);
        
        UIBanterPanel banter = InstantiatePanel<UIBanterPanel>();
        banter.IsNonModal = false;
        currentPlayerChatPanel = banter;

        DialogOptions o = new DialogOptions();
        o.originator = originator;
        o.isPlayerChat = true;
        banter.BeginDialog(graph, actor.SpeechPoint ?? actor.transform, actor.avatar, UIDialog.DialogType.Background, o,
            originator == DialogOptions.Originator.remote || originator == DialogOptions.Originator.player);
    }

	/// <summary>
	/// Hides every active banter panel under this object, tracked or not, including player chat
	/// bubbles parented under the UI camera.
	/// </summary>
	public void DismissAllDialogueBubbles()
	{
		var childDialogPanels = GetComponentsInChildren<UIBanterPanel>();
		if(childDialogPanels != null)
		{
			for(var i = 0; i < childDialogPanels.Length; i++)
			{
				childDialogPanels[i].Hide();
			}
		}
	}

    private void OnLevelUp(int newLevelId)
    {
        StartCoroutine(OnLevelUpCoroutine(newLevelId));
    }

    private IEnumerator OnLevelUpCoroutine(int newLevelId)
    {
        // Waits one frame, then until the XP bar has stopped sliding, before showing anything.
        yield return null;

        // Wait for XP bar to be done sliding
        while(TheHUD.UIRPBar.IsSliderMoving)
        {
            yield return null;
        }

        UILevelUpPanel panel;
        // With no modal open the panel is shown at once as non-modal; otherwise it is queued to
        // appear after the modal hides.
        if (currentPanel == null)
        {
            panel = Show<UILevelUpPanel>(false);
        }
        else
        {
            panel = AddToShowStack<UILevelUpPanel>();
        }

        if (panel == null)
            yield break;

        // Rewards are read from the cached data at newLevelId - 1, so reaching level 5 reads entry
        // 4. Missing data or an empty rewards string passes null.
        CharacterLevelData data = StatsManager.Instance.GetCachedLevelData(newLevelId - 1);
        Item.Package rewards = null;
        if (data != null && string.IsNullOrEmpty(data.Rewards) == false)
        {
            rewards = data.ReturnRewardsAsPackage();
        }

        panel.Populate(StatsManager.Instance.CurrentLevel, rewards);
    }
}
