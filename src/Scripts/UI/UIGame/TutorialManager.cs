using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Battle;
using System;
using Item;

public class TutorialManager : UIHUDElement {

    public ArrowHelper arrowHelper;
    public TapHelper tapHelper;
    public TextHelper textHelper;

    private bool init;
    private bool _teachingCrafting;
    private bool _teachingHUDInteraction;
    private bool _teachingQuestInteraction;
    private bool _teachingBanterInteraction;
    private const int maxTeachingBattleLevel = 3;

    public bool teachingBanterInteraction {
        get {
            if (!init) {
                initVars();
            }
            return _teachingBanterInteraction;
        }
        set {
            _teachingBanterInteraction = value;
            SetVar("teachingBanter", this.teachingBanterInteraction.ToString());
        }
    }
    public bool teachingQuestInteraction {
        get {
            if (!init) {
                initVars();
            }
            return _teachingQuestInteraction;
        }
        set {
            _teachingQuestInteraction = value;
            SetVar("teachingQuest", _teachingQuestInteraction.ToString());
        }
    }
    private int _teachingBattleLevel = maxTeachingBattleLevel;
    public int teachingBattle
    {
        get { 
            if (!init)
            {
                initVars();
            }
			return _teachingBattleLevel; 
        }
        set {
            _teachingBattleLevel = value;
            SetVar("teachingBattle", _teachingBattleLevel.ToString());
        }
    }
    public bool teachingCrafting {
        get {
            if (!init) {
                initVars();
            }
            return _teachingCrafting;
        }
        set {
            _teachingCrafting = value;
            // if we're no longer teaching this, unsubscribe from the panel
            if (!value) {
                UICraftingPanel cp = UIGamePanelManager.Instance.GetPanel<UICraftingPanel>(true);
                if (cp) {
                	Debug.Log("Unregistered player from crafting");
                    cp.onCraftingChange -= intermediaryCrafting.ViewChange;
                    cp.recipePageMasterController.recipePageCreated -= intermediaryCrafting.RecipePageCreated;
                }
                else {
					Debug.LogWarning("No craftingPanel found by tutorial manager.");
				}
            }
            SetVar("teachingCrafting", value.ToString());
        }
    }
    public bool teachingHUDInteraction {
        get {
            if (!init) {
                initVars();
            }
            return _teachingHUDInteraction;
        }
        set {
            _teachingHUDInteraction = value;
            SetVar("teachingHUDInteraction", value.ToString());
        }
    }

    public float DialogHelperDelay { get; private set; }

    public IntermediaryCrafting intermediaryCrafting;
    public IntermediaryBattle intermediaryBattle;
    public IntermediaryDialog intermediaryDialog;
    public IntermediaryQuest intermediaryQuest;

	// The tutorial will track UI panels, hide when they're covering the target, and bring it back when they're closed.
	private bool isObstructedByPanels = false;
	private Target currentTarget;
	private Target overrideTarget;

    void Start() {
        initVars();
		
		UIGamePanelManager.Instance.OnShow.Subscribe(panel => {
			if (IsTutorialObstructed()) OnPanelIsObstructing();
		});
		UIGamePanelManager.Instance.OnHide.Subscribe(panel => {
			if (isObstructedByPanels && !IsTutorialObstructed()) OnNoMorePanelsObstructing();
		});
	}
    private void initVars() {
        init = true;
        teachingBattle = GetIntVar("teachingBattle");
        teachingHUDInteraction = GetVar("teachingHUDInteraction");
        teachingCrafting = GetVar("teachingCrafting");
        teachingQuestInteraction = GetVar("teachingQuest");
        teachingBanterInteraction = GetVar("teachingBanter");
        TutorialLog.UpdateLog("***  Tutorial Status  ***");
        TutorialLog.UpdateLog(teachingBanterInteraction + " banter");
        TutorialLog.UpdateLog(teachingBattle + " battle");
        TutorialLog.UpdateLog(teachingHUDInteraction + " hudinteraction");
        TutorialLog.UpdateLog(teachingCrafting + " crafting");
        TutorialLog.UpdateLog(teachingQuestInteraction + " quest");
        TutorialLog.UpdateLog("***     -    -     ***");

        DialogHelperDelay = 4;
    }

    private void SetVar(string s, string value) {
        TutorialLog.UpdateLog("Setting " + s +  " to " + value);
        QuestSystem.QuestManager.Instance.UpdateGlobal(s, value);
    }
    private bool GetVar(string s) {
        string var = QuestSystem.QuestManager.Instance.GetGlobal(s);
        if (var != null) {
            TutorialLog.UpdateLog("Getting var " + var + " " + bool.Parse(var).ToString());
            return bool.Parse(var);
        }
        TutorialLog.UpdateLog("hitting last "); 
        return false;
    }
    private int GetIntVar(string s) {
        string var = QuestSystem.QuestManager.Instance.GetGlobal(s);
        int teachingLevel = maxTeachingBattleLevel;
        if (var != null) {
            int.TryParse(var, out teachingLevel);
        }
        return teachingLevel;
    }

    #region Tutorial Targets

    /// <summary>
    /// Updates the tutorial manager state; reposoitioning tutorial targets
    /// accordingly.
    /// </summary>
    /// <param name="mode"></param>
    public void UpdateMode(HUDMode mode) {
        switch (mode) {
            case HUDMode.Explorable:
				tapHelper.Depth = 9;

                tapHelper.tutorialTapIconController.offsetIcon = false;

                if (UIGamePanelManager.Instance.TheHUD.UITutorial.teachingQuestInteraction) { //bool teaching quest controls the things for unlocking the building crafting section
                    UIGamePanelManager.Instance.TheHUD.UIQuestIcons.questUpdate -= intermediaryQuest.ViewChange;
                    UIGamePanelManager.Instance.TheHUD.UIQuestIcons.questUpdate += intermediaryQuest.ViewChange;
                }
                break;
            case HUDMode.Crafting:
                tapHelper.Depth = 109;
                tapHelper.tutorialTapIconController.offsetIcon = true;
                tapHelper.SetHelperStateOff();
				UICraftingPanel cp = UIGamePanelManager.Instance.GetPanel<UICraftingPanel>(true);

                if (cp == null)
                {
                    cp = UICamera.mainCamera.gameObject.GetComponentInChildren<UICraftingPanel>();
                    TutorialLog.UpdateLog("Seeking crafting panel.");
                }


				if (cp) {
					if (teachingCrafting) {
                        cp.onCraftingChange -= intermediaryCrafting.ViewChange;
						cp.onCraftingChange += intermediaryCrafting.ViewChange;
						TutorialLog.UpdateLog("Registering on crafting change");
                        cp.recipePageMasterController.recipePageCreated -= intermediaryCrafting.RecipePageCreated;
						cp.recipePageMasterController.recipePageCreated += intermediaryCrafting.RecipePageCreated;
					}
					else {
						TutorialLog.UpdateLog("NOt teaching crafting");
					}
				}
				else {
					TutorialLog.UpdateLog("No crafting panel");
				}
				break;
            case HUDMode.Battle:

				tapHelper.Depth = 550;
                tapHelper.tutorialTapIconController.offsetIcon = true;
                if (teachingBattle <= maxTeachingBattleLevel) { 
					BattleRoomLogic.Instance.stateChanged -= intermediaryBattle.StateChanged;
					BattleRoomLogic.Instance.stateChanged += intermediaryBattle.StateChanged;
				}
                TutorialLog.UpdateLog("Entering battle mode;");
                TutorialLog.UpdateLog((UIGamePanelManager.Instance==null).ToString());
                UIGamePanelManager.Instance.OnShow.Unsubscribe(intermediaryBattle.HandlePanelShow);
                UIGamePanelManager.Instance.OnShow.Subscribe(intermediaryBattle.HandlePanelShow);
                break;
        }
    }

    public void switchOnTapHelper(bool b)
    {
        if (tapHelper)
            tapHelper.ShowPointer(b);
    }

	private bool IsTutorialObstructed () {
        UIGamePanelManager panelManager = UIGamePanelManager.Instance;
        if (panelManager.TheHUD.Mode != HUDMode.Explorable) return false;
		
        if (panelManager.IsPanelShowing<UIItemGetPanel>()) return true;
        if (overrideTarget == null && panelManager.IsPanelShowing<UIBanterPanel>()) return true;

        return false;
	}
	private void OnPanelIsObstructing () {
		isObstructedByPanels = true;
		HideTarget(false, false);
	}
	private void OnNoMorePanelsObstructing () {
		isObstructedByPanels = false;
		if (overrideTarget != null) ApplyTarget(overrideTarget, true);
		else if (currentTarget != null) ApplyTarget(currentTarget, false);
		
	}

    /// <summary>
    /// Sets the target of the tutorial tap helper to the given position.
    /// </summary>
    /// <param name="Target">The new target position.</param>
    /// <param name="delay">After how many seconds should the target get set?</param>
    /// <param name="primaryAction">Is the needed next action a primary tap instead of a selection tap?</param>
	/// <param name="isOverrideTarget">Will this target temporarily override any other targets until removed?</param> 
    public void SetTarget(Vector3 Target, float delay = 0f, bool primaryAction = true, bool isOverrideTarget = false) {
		Target target = new Target { TargetVector = Target, Delay = delay, IsPrimaryAction = primaryAction };
		ApplyTarget(target, isOverrideTarget);
    }

    /// <summary>
    /// Sets the target of the tutorial tap helper to the given GameObject.
    /// </summary>
    /// <param name="Target">The target.</param>
    /// <param name="ngui">Is the target an NGUI GameObject?</param>
    /// <param name="delay">After how many seconds should the target get set?</param>
    /// <param name="offset">The offset the target should be offset by.</param>
    /// <param name="textAssistance">Text to be displayed in the tutorial text helper.</param>
    /// <param name="primaryAction">Is the needed next action a primary tap instead of a selection tap?</param>
	/// <param name="isOverrideTarget">Will this target temporarily override any other targets until removed?</param> 
    public void SetTarget(GameObject Target, bool ngui, float delay = 0f, Vector3 offset = default(Vector3), string textAssistance = "", bool primaryAction = true, bool isOverrideTarget = false) {
		Target target = new Target { 
			TargetObject = Target, 
			IsTargetObjectNgui = ngui, 
			Delay = delay, 
			Offset = offset, 
			TextAssistance = textAssistance, 
			IsPrimaryAction = primaryAction 
		};
		ApplyTarget(target, isOverrideTarget);
    }

    /// <summary>
    /// Sets the target of the inventory tutorial based on its item category (e.g. "Food")
    /// </summary>
    /// <param name="c">The item category.</param>
    /// <param name="delay">After how many seconds should the target get set?</param>
    /// <param name="offset">The offset the target should be offset by.</param>
    /// <param name="textAssistance">Text to be displayed in the tutorial text helper.</param>
    /// <param name="primaryAction">Is the needed next action a primary tap instead of a selection tap?</param>
	/// <param name="isOverrideTarget">Will this target temporarily override any other targets until removed?</param> 
    public void SetTarget(ItemCategory c, float delay = 0f, Vector3 offset = default(Vector3), string textAssistance = "", bool primaryAction = true, bool isOverrideTarget = false) {
        List<UserItem> items = ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), c);

        int itemCount = items.Count;
        //error check if player doesn't have any of that cat defined
        if(itemCount <= 0){
            TutorialLog.UpdateLog("The requested catergory isn't held in the players inventory - tutorial doesn't have target, exiting");
            return;
        }

        //find the first item user user has the catergory
        int counter = 0;
        while(counter < itemCount - 1 && items[counter].Count <= 0){
            counter++;
        }
        TutorialLog.UpdateLog("Targeting    " + items[counter].defn.key);
		Target target = new Target { 
			TargetItemKey = items[counter].defn.key, 
			IsTappingItem = true, 
			Delay = delay, 
			Offset = offset, 
			TextAssistance = textAssistance, 
			IsPrimaryAction = primaryAction 
		};
		ApplyTarget(target, isOverrideTarget);
    }

    /// <summary>
    /// Sets the target of a tutorial drag from an inventory item to the given GameObject target.
    /// </summary>
    /// <param name="InventoryItemKey">The key of the inventory item to use.</param>
    /// <param name="Target">The target object to drag to.</param>
    /// <param name="delay">After how many seconds should the target get set?</param>
    /// <param name="textAssistance">Text to be displayed in the tutorial text helper.</param>
	/// <param name="isOverrideTarget">Will this target temporarily override any other targets until removed?</param>
    public void SetInventoryDragTarget(string InventoryItemKey, GameObject Target, float delay = 0f, string textAssistance = "", bool isOverrideTarget = false) {
		Target target = new Target { 
			DragItemKey = InventoryItemKey, 
			DragTargetObject = Target, 
			Delay = delay, 
			TextAssistance = textAssistance 
		};
		ApplyTarget(target, isOverrideTarget);
    }

    /// <summary>
    /// Sets the target of a tutorial drag from an inventory item to the given GameObject target.
    /// </summary>
    /// <param name="c">The item category.</param>
    /// <param name="Target">The target to drag to.</param>
    /// <param name="delay">After how many seconds should the target get set?</param>
    public void SetInventoryDragTarget(ItemCategory c, GameObject Target, float delay = 0f) {
        List<UserItem> items = ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), c);

        int itemCount = items.Count;
        //error check if player doesn't have any of that cat defined
        if (itemCount <= 0)
        {
            Debug.LogError("The requested catergory isn't held in the players inventory - tutorial drag doesn't have target, exiting");
            return;
        }
        SetInventoryDragTarget(items[0].defn.key, Target, delay, "", false);
    }

	/// <summary>
	/// Removes the target.
	/// </summary>
	public void RemoveTarget(bool overrideOnly = false) {
		// if clearing the override, revert back to normal target
		HideTarget(!overrideOnly, overrideOnly);
		if (overrideOnly) ApplyTarget(currentTarget, false);
    }

    /// <summary>
    /// Applies the given target settings to the TapHelper and ArrowHelper components.
    /// </summary>
    /// <param name="target">The target.</param>
	/// <param name="isOverride">Will this target temporarily override any other targets until removed?</param>
	private void ApplyTarget (Target target, bool isOverride) {
		if (target == null) return;
		
		if (!isOverride) {
			currentTarget = target;
			if (overrideTarget != null) return;
		} else {
			overrideTarget = target;
		}
		
		// Clear previous pointing target
		HideTarget(false, false);
		
		if (IsTutorialObstructed()) return;
		
        if (target.TargetObject != null)
        {
            tapHelper.tutorialTapIconController.performPrimary = target.IsPrimaryAction;
            if (target.IsTargetObjectNgui) tapHelper.SetTapHelpersNguiTarget(target.TargetObject, target.Delay, target.Offset);
            else arrowHelper.UpdatePlayers3dTarget(target.TargetObject, target.Delay, Vector3.zero);
            textHelper.UpdateText(target.TextAssistance);
        }
        else if (target.DragTargetObject != null)
        {
            arrowHelper.UpdatePlayers3dTarget(target.DragTargetObject, target.Delay, Vector3.zero);
            tapHelper.SetDragHelper(target.DragItemKey, target.DragTargetObject, target.Delay);
            textHelper.UpdateText(target.TextAssistance);
        }
        else if (target.IsTappingItem)
        {
            tapHelper.tutorialTapIconController.performPrimary = target.IsPrimaryAction;
            tapHelper.SetTapHelpersInventoryTarget(target.TargetItemKey, target.Delay, target.Offset);
            tapHelper.tweenPosition.gameObject.SetActive(true);
        }
        else
        {
            tapHelper.tutorialTapIconController.performPrimary = target.IsPrimaryAction;
            tapHelper.SetTapHelpers2dTarget(target.TargetVector);
        }
		
		// Clamp the delay to a maximum of 1 second
		target.Delay = Mathf.Min(target.Delay, 1);
    }
	/// <summary>
	/// Hides the arrow and tap helper targeting.
	/// Does not remove the targets, thus can be used to obfuscate the target without losing it.
	/// </summary>
	private void HideTarget (bool clearCurrentTarget, bool clearOverrideTarget) {
		// Hide and deactivate the target
        arrowHelper.UpdatePlayers3dTarget(null, 0, Vector3.zero);
        textHelper.UpdateText("");
        TapHelper.state = TapHelper.HelperStates.Off;
		tapHelper.ShowPointer(false);
		TutorialLog.UpdateLog("Removing Target");
		if (clearOverrideTarget) overrideTarget = null;
		if (clearCurrentTarget) currentTarget = null;
	}
    #endregion

	[Serializable]
	private class Target {
        public GameObject TargetObject;
        public bool IsTargetObjectNgui;
        public GameObject DragTargetObject;

        public string DragItemKey;

        public string TargetItemKey;
        public bool IsTappingItem;
        public Vector3 TargetVector;

        public Vector3 Offset;
        public float Delay;
        public bool IsPrimaryAction;
        public string TextAssistance;
	}
}

public class TweenObjects : UIMetaTweener
{
	[SerializeField, HideInInspector] public float totalDelay = 1.0f;
	[SerializeField, HideInInspector] GameObject[] objects;
	
	List<UITweener> createdTweens;
	
	protected override IEnumerable<UITweener> ManagedTweens
	{
		get
		{
			if (createdTweens == null)
			{
				InitializeCreatedTweens();
			}
			
			return createdTweens;
		}
	}
	
	public override bool ManagesSubTweenTargets { get { return true; } }
	
	public int TargetCount { get { return objects != null ? objects.Length : 0; } }	
	
	public override bool enabled
	{
		get { return base.enabled; }
		set 
		{
			base.enabled = value;
			
			if (createdTweens != null)
			{
				foreach (var tween in createdTweens)
				{
					tween.enabled = this.enabled;
				}
			}
		}
	}
	
	protected override void FillCopy(UITweener copy)
	{
		if (copy == null || !(copy is TweenObjects))
			return;

		base.FillCopy(copy);
		
		var o = (TweenObjects)copy;

		o.objects = (GameObject[])objects.Clone();

		o.totalDelay = totalDelay;
		
		o.createdTweens = createdTweens != null ? new List<UITweener>(createdTweens) : null;
	}

	void InitializeCreatedTweens()
	{
		createdTweens = new List<UITweener>();
			
		// disable original tweens
		foreach (var tween in tweens)
		{
			tween.enabled = false;
		}
			
		var delayPerObject = objects.Length > 1 ? totalDelay / (objects.Length - 1) : totalDelay;
		var currentDelay = 0.0f;
			
		// create copies for each game object
		foreach (var o in objects)
		{
			List<UITweener> objTweens = new List<UITweener>();

			foreach (var tween in tweens)
			{
				var newTween = tween.CopyTo(o);

				if (newTween != null)
				{
					newTween.ResetToBeginning();
					newTween.enabled = this.enabled;
					createdTweens.Add(newTween);
					objTweens.Add(newTween);
					newTween.delay += currentDelay;
				}
			}
			
			currentDelay += delayPerObject;
		}
	}
}

public class TweenShaderFloat : TweenShaderParameter<float>
{
	override protected float ShaderValue
	{
		get { return CachedMaterial.GetFloat(parameterName); }
		set { CachedMaterial.SetFloat(parameterName, value); }
	}

	protected override void OnUpdate (float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
	}
}

public class TweenShaderInt : TweenShaderParameter<int>
{
	override protected int ShaderValue
	{
		get { return CachedMaterial.GetInt(parameterName); }
		set { CachedMaterial.SetInt(parameterName, value); }
	}

	protected override void OnUpdate (float factor, bool isFinished)
	{
		value = (int)((float)from * (1f - factor) + (float)to * factor);
	}
}

public abstract class TweenShaderParameter<T> : UIValueTweener
{
	public T from;
	public T to;
	public string parameterName;
	
	Material cachedMaterial;
	
	abstract protected T ShaderValue { get; set; }
	
	public T value
	{
		get
		{
			return (CachedMaterial != null && CachedMaterial.HasProperty(parameterName) ? ShaderValue : default(T));
		}
		set
		{
			if (CachedMaterial != null && CachedMaterial.HasProperty(parameterName))
			{
				ShaderValue = value;
			}
		}
	}
	
	protected Material CachedMaterial
	{
		get
		{
			if (cachedMaterial == null)
			{
				cachedMaterial = this.target.GetComponent<Renderer>().material;
			}
			return cachedMaterial;
		}
	}
	
	protected override void OnTargetChange()
	{
		base.OnTargetChange();
		
		cachedMaterial = null;
	}
	
	protected override void FillCopy(UITweener copy)
	{
		if (copy == null || !(copy is TweenShaderParameter<T>))
			return;
		
		base.FillCopy(copy);
		
		var o = (TweenShaderParameter<T>)copy;
		
		if (initializeFromWithCurrent)
		{
			o.SetStartToCurrentValue();
		}
		else
		{
			o.from = from;
		}
		
		if (initializeToWithCurrent)
		{
			o.SetEndToCurrentValue();
		}
		else
		{
			o.to = to;
		}
		
		o.value = value;
	}
	
	[ContextMenu("Set 'From' to current value")]
	public override void SetStartToCurrentValue()
	{
		from = value;
	}

	[ContextMenu("Set 'To' to current value")]
	public override void SetEndToCurrentValue()
	{
		to = value;
	}
	
	[ContextMenu("Assume value of 'From'")]
	protected override void SetCurrentValueToStart()
	{
		value = from;
	}
	
	[ContextMenu("Assume value of 'To'")]
	protected override void SetCurrentValueToEnd()
	{
		value = to;
	}
}

public class TweenShaderVector : TweenShaderParameter<Vector4>
{
	override protected Vector4 ShaderValue
	{
		get
		{
			return CachedMaterial.GetVector(parameterName);
		}
		set
		{
			CachedMaterial.SetVector(parameterName, value);
		}
	}

	protected override void OnUpdate (float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
	}
}

[RequireComponent (typeof(UITexture))]
public class TweenUVRect : MonoBehaviour
{
	public Vector2 xySpeed;
	public UIScrollView scrollviewForMomentum;
	
	UITexture uiTexture;
	
	void Awake()
	{
		uiTexture = GetComponent<UITexture>();
	}
	
	void Update ()
	{
		if (scrollviewForMomentum != null)
		{
			UpdateUV(scrollviewForMomentum.currentMomentum);
		}
		else if (xySpeed != Vector2.zero)
		{
			UpdateUV(new Vector2(1, 1));
		}
	}
	
	void UpdateUV (Vector2 multiplier)
	{
		if (multiplier != Vector2.zero)
		{
			var rect = uiTexture.uvRect;
		
			rect.x = Mathf.Repeat(uiTexture.uvRect.x + xySpeed.x * Time.deltaTime * multiplier.x, 1f);
			rect.y = Mathf.Repeat(uiTexture.uvRect.y + xySpeed.y * Time.deltaTime * multiplier.y, 1f);
	
			uiTexture.uvRect = rect;
		}
	}
}
