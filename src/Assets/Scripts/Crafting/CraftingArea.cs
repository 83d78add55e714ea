/*
 * Runs the crafting minigame for one recipe: first the player gathers ingredients, then a Hammer
 * Time tapping phase runs, then the crafted item is granted. StartCrafting resets the per-recipe
 * state and reads the recipe item's level. Below level 12 the player drops inventory items one at
 * a time as the thought bubble asks for them; from level 12 up, the RollMasterCrafting coroutine
 * feeds item ingredients in automatically. Each accepted ingredient goes through
 * AddItemToCraftingPool, or RecieveAether for aether, which marks it in ingredientsTodo and
 * advances currentIngredentIterator, the shared index of the ingredient expected next. Once every
 * ingredient is marked, InitHammerTime waits for the hammer animation, Update turns clicks into a
 * decaying fill bar, and a nearly full bar calls Craft. Craft submits an inventory package, raises
 * the recipe's level attribute and sends tracking and quest events, while Reset clears the whole
 * session back to its starting state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Item;
using QuestSystem;
using System;

public class CraftingArea : MonoBehaviour
{
	#region Variables

	/// <summary>
	/// Handler type for itemRequired; it receives the item the thought bubble now shows and a drop
	/// position, which this class always passes as the default vector.
	/// </summary>
	public delegate void ItemRequired(UserItem i, Vector3 dropzone = default(Vector3));

	/// <summary>
	/// Starts with an empty handler so raising the event never needs a null check; Start adds the
	/// tutorial's handler while crafting is being taught.
	/// </summary>
	public event ItemRequired itemRequired = (UserItem i, Vector3 dropzone) => { return; };

	/// <summary>
	/// Read by RequestingAether, the master-crafting loop and Refund; within this class it is only
	/// assigned, to false, in Reset.
	/// </summary>
	public bool AetherPaid;

    private bool hasRequiredIngredents = true;

	private bool _hammerTime;

	/// <summary>
	/// Feeds the per-frame lerp factor in Update as sin(smoothing × π × 0.1); at 1 that is about
	/// 0.31, so the bar closes roughly a third of the remaining gap each frame.
	/// </summary>
	public float smoothing = 1;

	/// <summary>
	/// Hits removed per second per unit of fill in Update, so a fuller bar drains faster: at fill
	/// 0.5 and 60 fps that is about 0.0375 hits per frame.
	/// </summary>
	public float decayRatePerSecond = 4.5f;

	/// <summary>
	/// Hits added by each Hammer Time click; with 10 required hits, seven clicks (10.5) pass the
	/// 0.98 finish line if decay is ignored.
	/// </summary>
	public float OnHitFillAmount = 1.5f;
	
	/// <summary>
	/// Normal-mode hit target returned by requiredHits; Start overwrites it with requiredHits, so
	/// it becomes 5 if the level already counts as master at that moment.
	/// </summary>
	private float resetRequiredHits = 10;

	private bool inProcessOfMasterCrafting;

	/// <summary>
	/// Set once the hammer item has been requested from the avatar, so later LoadHammer calls only
	/// toggle the existing object.
	/// </summary>
	private bool holdingHammer;

	private const string HammerAnimationName = "ANM__HammerTimeReady";

	private const string IdleAnimationName = "Idle";

	public Transform handFlurryCreationPoint;

	public Transform FireSpawnPoint;

	public Spin HammerTimeSpinner;

	public HammerTimeLogoController hammerTimeLogoController;

	public UICraftingPanel craftingPanel;

	public ItemDefn customHolding;

    public VisualAvatar _avatar;

    /// <summary>
    /// Index into recipe.ingredients of the ingredient expected next; ingredient checks, pot
    /// inserts and bubble updates all read it, so it must stay below the ingredient count.
    /// </summary>
    private int currentIngredentIterator;

	/// <summary>
	/// Loaded from the recipe item's actualLevel attribute; 12 or more switches to master crafting,
	/// and Craft adds one after each success.
	/// </summary>
	public int currentItemCraftingLevel;

    public TweenScale HammerTween;

    private float currentHits;

    private float previousFill;

	public VisualAvatar VisualAvatar;
	
	public Animator cameraAnim;

	public Animator thoughtBubbleAnimator;

	public CraftingIngredentController thoughtBubble;

	public CraftingCard recipe;

    private GameObject overlay;

    private GameObject craftingCamera;

    public GameObject handFlurry;

    public GameObject Hammer;

    public GameObject Avatar;
	
	public GameObject BubbleImage;

    public GameObject HammerTimePanel;

	public GameObject FireTrail;

	public GameObject FireMasterTrail;

    public UIItemGetPanel ItemGetCraftingPanel;

	public UIItemGetEngineerPanel ItemGetEngineeringPanel;

	public UISprite fillForeground;

    /// <summary>
    /// Pot contents keyed by definition key, so there is at most one entry per key; Craft turns
    /// these into negative package entries.
    /// </summary>
    public Dictionary<string, UserItem> ItemsInPot = new Dictionary<string, UserItem>();

    /// <summary>
    /// One flag per recipe ingredient, set true when that ingredient is supplied; CheckIfReady
    /// needs every flag true.
    /// </summary>
    public Dictionary<Ingredient, bool> ingredientsTodo = new Dictionary<Ingredient, bool>();

	/// <summary>
	/// Cogs for master crafting, indexed by ingredient position, so it needs an entry at each
	/// position that holds an item ingredient.
	/// </summary>
	public List<GameObject> masterCogs = new List<GameObject>();

    /// <summary>
    /// Seconds Craft waits before showing the item-get panel.
    /// </summary>
    private float itemGetDelay = 1.65f;

    #endregion Variables

    #region Properties

    /// <summary>
    /// Only a false-to-true change notifies the crafting panel with the hammertime state; setting
    /// the same value again does nothing.
    /// </summary>
    private bool hammerTime
	{
		get { return _hammerTime; }
		set
		{
			if (_hammerTime != value)
			{
				if (value)
				{
					craftingPanel.CraftingStateChange("hammertime");
				}

				_hammerTime = value;
			}
		}
	}

	private bool masterCrafter
	{
		// Level 12 and up is master crafting; ShowSparks uses the same split through its level-11
		// test.
		get { return currentItemCraftingLevel >= 12; }
	}

	/// <summary>
	/// Master crafting needs 5 hits; otherwise this returns resetRequiredHits, which is 10 unless
	/// Start changed it.
	/// </summary>
	public float requiredHits
	{
		get
		{
			if (masterCrafter)
			{
				return 5;
			}

			return resetRequiredHits;
		}
	}

	/// <summary>
	/// Looked up through the avatar's children on every access, so it is null while the avatar has
	/// no animator.
	/// </summary>
	public Animator anim
	{
		get { return this.Avatar.GetComponentInChildren<Animator>(); }
	}

    /// <summary>
    /// Returns true only when every ingredient flag is set; an unpaid aether cost just logs a
    /// message and does not change the result.
    /// </summary>
    private  bool CheckIfReady()
	{
		foreach (var v in ingredientsTodo)
		{
			if (!v.Value)
			{
                return false;
            }
		}
        if (!AetherPaid && recipe.AetherCost > 0)
        {
            Debug.Log("PAY YO AETHER");
        }
		return true;
	}

    /// <summary>
    /// Set once all ingredients are in, after which OnDrop and RecieveAether refuse further items;
    /// Reset clears it.
    /// </summary>
    public bool isReady { get; private set; }

	#endregion Properties

	#region MonoBehaviour

	/// <summary>
	/// True while the aether is unpaid and the thought bubble is asking for aether.
	/// </summary>
	public bool RequestingAether()
	{
		return !AetherPaid && (this.thoughtBubble.RequestingAether());

	}

	public int AetherRequirement()
	{
		return this.recipe.AetherCost;
	}

	/// <summary>
	/// The tutorial handler is added only when the HUD exists and is teaching crafting;
	/// requiredHits is captured here, and the avatar component is looked up if none was assigned.
	/// </summary>
	private void Start()
    {
		if (UIGamePanelManager.Instance.TheHUD && UIGamePanelManager.Instance.TheHUD.UITutorial.teachingCrafting)
		{
			this.itemRequired += UIGamePanelManager.Instance.TheHUD.UITutorial.intermediaryCrafting.ItemRequired;
		}

		resetRequiredHits = requiredHits;
		craftingCamera = craftingPanel.CraftingCamera;
		if (!_avatar)
        {
			_avatar = Avatar.GetComponent<VisualAvatar>();
		}
	}

	/// <summary>
	/// Music states: crafting starts in StartCrafting, hammertime replaces it in InitHammerTime,
	/// success replaces hammertime in Craft, and StopAllCraftingMusic fails all three.
	/// </summary>
	[SerializeField] MusicCondition craftingMusicCondition;
	[SerializeField] MusicCondition hammertimeMusicCondition;
	[SerializeField] MusicCondition successMusicCondition;
	#endregion MonoBehaviour

	public void EnableCollider(bool enable)
    {
        GetComponent<Collider>().enabled = enable;
	}

    /// <summary>
    /// With load true, the first call creates a hammer item and asks the avatar to hold it, storing
    /// the spawned object in Hammer when the callback runs; later calls just reactivate Hammer.
    /// With load false it hides Hammer if one exists.
    /// </summary>
    private void LoadHammer(bool load = true)
    {
        if (load)
		{
            if (!holdingHammer)
			{
				UserItem item = new UserItem("ITM_CraftHammer", 0);
				item.defn.subCategory = "Crafting"; // So it doesn't try and load another hammer

				_avatar.HoldItem(item.defn, (GameObject go) =>
				{
					Hammer = go;
                });

                holdingHammer = true;
			}
			else
			{
				Hammer.SetActive(true);
			}
		}

        else if (Hammer != null)
        {
			Hammer.SetActive(false);
        }
		
	}

    #region Loading The Crafting Panel

    /// <summary>
    /// Sets up Crafting Scene
    /// </summary>
    /// <param name="recipe">Recipe that this minigame is initalized with</param>
    /// <param name="craftingLevel">The crafting level of the item you're creating.</param>
    public void StartCrafting(CraftingCard recipe, int craftingLevel)
    {		
		// Clears the bubble image's item before the new recipe's first ingredient is shown.
		BubbleImage.GetComponent<UIUserItem>().SetItem(null, false, false, Requests.RequestType.UITextureBundleCritical, false);
		currentIngredentIterator = currentItemCraftingLevel = 0;

		// TryParse writes 0 when the attribute is missing or not a number, so such recipes start
		// as level-0 normal crafting.
		int.TryParse(recipe.recipeItem.Details.GetAttribute("actualLevel"), out currentItemCraftingLevel);

		hasRequiredIngredents = true;
		this.ingredientsTodo.Clear();
		this.ItemsInPot.Clear();
		LoadHammer(false);
		craftingMusicCondition.TriggerConditionMet();
		// Dictionary.Add throws if the same ingredient object appears twice in the recipe.
		foreach (var item in recipe.ingredients)
		{
			this.ingredientsTodo.Add(item, false);
		}

        if (anim)
        {
            anim.SetTrigger(IdleAnimationName);
        }
        // Assigned before the two calls below, which read this.recipe and the iterator reset
        // above.
        this.recipe = recipe;
		AssessCraftingLevel();
		AssistPlayerFindingInventory();
	}

    //Using this function to assess whether this is normal crafting or master crafting
    public void AssessCraftingLevel()
    {
        // Master crafting hides the bubble and lets RollMasterCrafting supply the ingredients;
        // otherwise the bubble shows ingredient 0 and opens, which raises itemRequired.
        if (masterCrafter)
        {
            SetThoughtBubble(false);
            StartCoroutine("RollMasterCrafting");
        }
        else
        {
            Ingredient i = recipe.ingredients[currentIngredentIterator];
            thoughtBubble.SetIngredient(recipe.ingredients[currentIngredentIterator], true);
            SetThoughtBubble(true);
        }
    }

    #endregion Loading The Crafting Panel

    #region THOUGHT BUBBLE

    /// <summary>
    /// Drives the bubble animator's Show flag; showing also raises itemRequired with the bubble's
    /// current item unless Hammer Time is active.
    /// </summary>
    public void SetThoughtBubble(bool b)
    {
        thoughtBubbleAnimator.SetBool("Show", b);
        if (!b) //Deactivate item you need to get
        {
			BubbleImage.GetComponent<UIUserItem>().HideIcon();
			thoughtBubble.UnsetWeaponIcon();
		}
		else if (!hammerTime)
		{
			// OnShowingThoughtBoubble
			this.itemRequired(BubbleImage.GetComponent<UIUserItem>().UserItem, default(Vector3));
		}
    }

	#endregion THOUGHT BUBBLE


	/// <summary>
	/// Shows the icon. Only show icon if we're not on Hammertime
	/// </summary>
	public void ShowIcon()
	{
        if(!inProcessOfMasterCrafting && !hammerTime)
            BubbleImage.GetComponent<UIUserItem>().ShowIcon();
	}


    void AssistPlayerFindingInventory()
    {
        // Scrolls the inventory to the current ingredient only for non-master recipes above level
        // 0 whose filtered inventory holds six or more items; an item ingredient scrolls to that
        // item, an item-type ingredient to its subcategory.
        if (UIGamePanelManager.Instance.TheHUD.UIInventory.FilteredItems.Count >= 6
			&& !masterCrafter
            && currentItemCraftingLevel > 0)
        {
            if (recipe.ingredients[currentIngredentIterator] is IngredientItem)
            {
                IngredientItem o = recipe.ingredients[currentIngredentIterator] as IngredientItem;
                UIGamePanelManager.Instance.TheHUD.UIInventory.ScrollToItem(o.item);
            }
            else if (recipe.ingredients[currentIngredentIterator] is IngredientItemType)
            {
                IngredientItemType o = recipe.ingredients[currentIngredentIterator] as IngredientItemType;
                UIGamePanelManager.Instance.TheHUD.UIInventory.ScrollToSubCat(o.itemType);
            }
        }
    }

    /// <summary>
    /// Controls Item Crafting
    /// </summary>
    /// <returns></returns>
    System.Collections.IEnumerator RollMasterCrafting()
    {
        SetThoughtBubble(false);
        // Ingredient i is read here while AddItemToCraftingPool reads currentIngredentIterator;
        // they stay equal because StartCrafting resets the iterator to 0 and each accepted
        // ingredient advances it by one.
        for (int i = 0; i < recipe.ingredients.Count; i++)
        {
            // Before the first ingredient, an unpaid aether cost points the aether meter at
            // aetherGatherPosition.
            if (i == 0 && !AetherPaid  && this.recipe.AetherCost > 0)
            {
                UIGamePanelManager.Instance.TheHUD.UIAetherMeter.OverrideAetherTarget(this.aetherGatherPosition);
            }
            yield return new WaitForSeconds(0.3f);
            if (recipe.ingredients[i] is IngredientItem)
            {
                MasterCraftingAutomaticCog cog = masterCogs[i].GetComponent<MasterCraftingAutomaticCog>();
                IngredientItem regularItem = recipe.ingredients[i] as IngredientItem;

                cog.gameObject.SetActive(true);
                cog.BuildCog(regularItem.item);

                cog.SetTweenActive();
                // Retriggers a crafting animation every 0.4 s until the animator leaves Idle, so
                // the cog's item is added only once the avatar is animating.
                while (this.anim.GetCurrentAnimatorStateInfo(0).IsName(IdleAnimationName))
                {
                    yield return new WaitForSeconds(0.4f);
                    PlayCraftingAnimation();
                }
                // True means the last ingredient went in and Hammer Time has begun, so the loop
                // ends.
                if (AddItemToCraftingPool(regularItem.item))
                {
                    yield break;
                }
            }
            else if (recipe.ingredients[i] is IngredientItemType)
            {
                // An item-type ingredient is not picked automatically: the coroutine scrolls the
                // inventory to that subcategory and stops, leaving the rest to player drops.
                UnityEngine.Debug.Log("Breaking coroutine");
                IngredientItemType o = recipe.ingredients[i] as IngredientItemType;
                UIGamePanelManager.Instance.TheHUD.UIInventory.ScrollToSubCat(o.itemType);
                yield break;
            }
            else
            {
                // Any other ingredient kind is handled as the aether payment: the meter target is
                // restored and the recipe's full aether cost goes to RecieveAether.
                if (!AetherPaid && this.recipe.AetherCost > 0)
                {
                    UIGamePanelManager.Instance.TheHUD.UIAetherMeter.OverrideAetherTarget(false);
                    RecieveAether(AetherRequirement());
                }
            }

        }
    }

    /// <summary>
    /// Adds item to the crafting pool.
    /// </summary>
    /// <param name="item">The item that we want to add</param>
    /// <returns></returns>
    bool AddItemToCraftingPool(UserItem item)
    {
        // The current ingredient converts the offered item into its pot entry, and that entry is
        // then hidden in the inventory.
        UserItem used = recipe.ingredients[currentIngredentIterator].CreateItemForPot(item);

        UIGamePanelManager.Instance.TheHUD.UIInventory.HideUserItem(used);

        // A second item with the same key is not added and only a warning is logged, but the
        // ingredient is still marked done below.
        if (!ItemsInPot.ContainsKey(used.defn.key))
        {
            ItemsInPot.Add(used.defn.key, used);
        }

        else
        {
            Debug.LogWarning("Attempting to add an item which already exists in crafting pool.");
        }

		if(this.ingredientsTodo.ContainsKey(this.recipe.ingredients[currentIngredentIterator]))
			this.ingredientsTodo[recipe.ingredients[currentIngredentIterator]] = true;


        // On completion, the master coroutine is stopped, Hammer Time is started and a random
        // crafting animation plays; otherwise the next ingredient is requested and the inventory
        // is scrolled to it.
        if (CheckIfReady())
        {
            isReady = true;
            inProcessOfMasterCrafting = false;
            StopCoroutine("RollMasterCrafting");
            ItemHasAllIngredents();
            PlayCraftingAnimation();
            return true;
		}
		else
		{
			IterateCrafting();
			AssistPlayerFindingInventory();
		}
        return false;
    }

    /// <summary>
    /// Called on drop event
    /// </summary>
    /// <param name="go"></param>
    private void OnDrop(GameObject go)
    {
        // Once all ingredients are in, any drop only plays the Fail animation.
        if (this.isReady)
        {
			PlayCraftingAnimation("Fail");
            return;
        }

		// The go argument is not read; the item comes from the inventory selection, and the drop
		// is ignored when nothing is selected.
		if (!InventoryPanelTouchManager.Instance.IsItemSelected)
			return;

		UserItem item = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;

        // Scans the pot for the item's key so an item already given can be rejected.
        bool seenItem = false;
        foreach (var v in ItemsInPot)
        {
            if(v.Key == item.defn.key)
            {
                seenItem = true;
                Debug.Log("Already provided");
            }
            Debug.Log(v.Key + " " + item.defn.key);
        }

        // Rejected when the current ingredient does not accept the item or its key is already in
        // the pot; the single bar evaluates both sides.
        if (!recipe.ingredients[currentIngredentIterator].UsesItem(item)
            |seenItem)
        {
            Debug.Log("You've used the wrong ingredient!!!");
			PlayCraftingAnimation("Fail");
			AudioService.Instance.UI.PlayUIAudio("WrongItem", 0);
			return;
        }

        // A random crafting animation starts before the item is added, then sounds play and the
        // inventory selection is cleared.
        PlayCraftingAnimation();
        AddItemToCraftingPool(item);

        AudioService.Instance.UI.PlayUIAudio("GiveItem");
        AudioService.Instance.SFX.RequestAndPlaySound(item.defn.soundKey, this.transform);
		
        InventoryPanelTouchManager.Instance.Deselect();
    }

    /// <summary>
    /// Handles single click event. Whacks hammer on HammerTime
    /// </summary>
    private void OnClick()
    {
		// Every click first goes through OnDrop, so clicking the area with an inventory item
		// selected supplies that item.
		OnDrop(null);
        if (hammerTime)
        {
			// During Hammer Time each click adds OnHitFillAmount hits and plays spark, light,
			// logo, animation and sound feedback.
			ShowSparks();
			FlareLighting();
            hammerTimeLogoController.HammerHit();
            currentHits += OnHitFillAmount;
            anim.SetTrigger("SingleWhack");
            AudioService.Instance.SFX.PlaySound("SND_Crafting_Hammertime-Hit", transform);
		}
    }

    private void Update()
    {
        if (hammerTime)
        {
            // Example: 10 required hits and 4.5 current hits give a target ratio of 0.45, which
            // the bar approaches over several frames.
            float fillRatio = currentHits / requiredHits;

            // Set the fill of our bar
            this.fillForeground.fillAmount = Mathf.Lerp(this.fillForeground.fillAmount, fillRatio, Mathf.Sin(smoothing * Mathf.PI * 0.1f));

            // Set the rotation of our HT gear
            this.HammerTimeSpinner.transform.rotation = Quaternion.Euler(0, 0, this.fillForeground.fillAmount * 360 * -1);

            // Restarts the hammer tween on every frame the bar holds any fill.
            if (this.fillForeground.fillAmount > 0)
                this.HammerTween.ResetToBeginning();

            previousFill = fillRatio;
			// The lerp only approaches its target, so the phase ends at 0.98; hammerTime is
			// cleared in the same frame, so Craft runs once.
			if (this.fillForeground.fillAmount >= 0.98)
			{
                Craft();
                this.hammerTime = false;
                currentHits = 0;
                fillForeground.fillAmount = 0;
                SetThoughtBubble(false);
            }

                // Decay scales with the current fill, and the clamp below keeps the hit count from
                // going negative between clicks.
                currentHits -= fillForeground.fillAmount * decayRatePerSecond * Time.deltaTime;
            if (currentHits < 0)
            {
                currentHits = 0;
            }
        }
    }
    /// <summary>
    /// Ends Hammer Time without crafting; the property setter sends no panel notification for this
    /// change.
    /// </summary>
    public void DisappearHammerPanel()
    {
        hammerTime = false;
        HammerTimePanel.SetActive(false);
		currentHits = 0;
    }

    /// <summary>
    /// Item has all ingredents in the pot.
    /// </summary>
    private void ItemHasAllIngredents()
    {
        // Callers set isReady before this; it notifies the panel, hides the bubble and starts
        // InitHammerTime.
        craftingPanel.CraftingStateChange("finishedIngredients");
        SetThoughtBubble(false);
        inProcessOfMasterCrafting = false;
        StartCoroutine("InitHammerTime");
    }

    /// <summary>
    /// Initialize the hammer time minigame
    /// </summary>
    System.Collections.IEnumerator InitHammerTime()
    {
        int hash = Animator.StringToHash(HammerAnimationName);

        bool waitingForHammertime = true;

        // Clears pending triggers and sets WhackReady, then polls once per frame until the
        // animator reaches the hammer-ready state; the loop has no timeout and ends only on that
        // state or when Reset stops the coroutine.
        anim.ResetTrigger("Whack");
        anim.ResetTrigger("Assemble");

        anim.SetBool("WhackReady", true);
        anim.ResetTrigger("Fail");

        while (waitingForHammertime)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).IsName(HammerAnimationName))
            {
                waitingForHammertime = false;
            }

            yield return new WaitForEndOfFrame();
        }

        anim.ResetTrigger("Fail");

        // #Crafting - Make sure the player is still in the crafting scene, if not cancel the initialization of Hammertime
        if (this.craftingPanel.craftingView != UICraftingPanel.CraftingView.Crafting)
        {
            this.StopHammerTime();
            this.Reset();
            yield break;
        }
        else
        {
            // Set before SetThoughtBubble(true) below, so showing the bubble here does not raise
            // itemRequired.
            hammerTime = true;
            AudioService.Instance.SFX.PlaySound("SND_Crafting_Transition-Hammertime", transform);
            hammertimeMusicCondition.TriggerConditionMet();
            craftingMusicCondition.TriggerConditionFail();
            hammerTimeLogoController.Init();
            HammerTween.Play();
            LoadHammer();
            cameraAnim.SetTrigger("Hammer");
            SetThoughtBubble(true);
            HammerTimePanel.SetActive(true);
            hammerTimeLogoController.ActivateHammerTimeLogoTween(true);
            fillForeground.fillAmount = 0;
            UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(true);
        }
    }

    /// <summary>
    /// Undoes the Hammer Time visuals and brings back the inventory bar; hammerTime itself is
    /// cleared by the callers, Update or DisappearHammerPanel.
    /// </summary>
    private void StopHammerTime()
    {
        hammerTimeLogoController.ActivateHammerTimeLogoTween(false);
        this.SetThoughtBubble(false);
        LoadHammer(false);

		// Hide the panel
		this.HammerTimePanel.SetActive(false);

        // #Crafting - Show the inventory bar again
        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(false);
        SetThoughtBubble(false);
    }
    /// <summary>
    /// Removes items from inventory, gives user a crafted item.
    /// </summary>
    private void Craft()
    {
        // The Start and End calls on the transaction stack bracket the whole craft under the
        // HammerTime name; any exception in between is caught and logged.
        try
        {
            // We need to only allow one crafting transation since the ITU stack can overflow to the point where crashing occurs
            // so we're waiting until its done before anything else can happen; it may take awhile, but an item transaction will
            // never be ignored. This also means they can't run away without their item now. SmartfoxServer.
            Requests.RequestManager.Instance.UserTransactionStack.Start(GameCore.Instance.SmartFox,
                "HammerTime");

            this.StopHammerTime();

            // #Crafting -Hide the aether panel since it wont be there anymore
            UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.Aether);

            // #Crafting -Hide the item title the player was crafting since its done
            this.craftingPanel.SelectedItemTitle.gameObject.SetActive(false);

            // Applies the inventory package and schedules the item-get panel.
            Craft(recipe, ItemsInPot);
            craftingPanel.CraftingStateChange("itemrecieve");
            successMusicCondition.TriggerConditionMet();
            hammertimeMusicCondition.TriggerConditionFail();
            cameraAnim.SetTrigger("ItemGet");
            PlayCraftingAnimation("Complete");
            // The in-memory level rises here, and the recipe item's actualLevel attribute is
            // raised below and passed to UpdateItem; for example "11" becomes "12", which makes
            // the next StartCrafting a master session.
            currentItemCraftingLevel++;

            // Crafting-Increment crafting level so we know our progress

            Item.UserItem ui = recipe.recipeItem;
            XMLNode xml = ui.Details;
            int levelCounter = 0;
            int.TryParse(xml.GetAttribute("actualLevel"), out levelCounter);
            xml.SetAttribute("actualLevel", (++levelCounter).ToString());

            // A 10% roll for a stat bonus: a crafting stat of 160 gives (160 − 100) / 25 = 2.4,
            // rounded up to +3; at 100 or less the bonus is not positive and nothing is written.
            if (UnityEngine.Random.Range(0f, 100f) < 10f)
            {
                int bonus = Mathf.CeilToInt((StatsManager.Instance.GetStat(StatsManager.Stat.Crafting) - 100) / 25f);
                if (recipe.recipeItem.defn != null && recipe.recipeItem.defn.statBonuses != null && recipe.recipeItem.defn.statBonuses.Keys.Count > 0 && bonus > 0)
                {
                    // Picks one of the recipe item's stat-bonus keys at random and stores it as
                    // "key=+bonus|ADD" in the Bonuses attribute, then flags the selected panel
                    // entry as having a bonus.
                    List<string> possibleKeys = recipe.recipeItem.defn.statBonuses.Keys.ToList();
                    int key = UnityEngine.Random.Range(0, possibleKeys.Count);
                    xml.SetAttribute("Bonuses", possibleKeys[key] + "=+" + bonus + "|ADD");

                    if (craftingPanel.Selected != null)
                    {
                        craftingPanel.Selected.gotBonus = true;
                    }
                }
            }

            // Writes the changed attributes back through the item manager with the recipe item's
            // key and count.
            ItemManager.Instance.UpdateItem(ui.ItemKey, ui.Count, xml);

            // #Tracking/QuestSystem - log item created
            string key2 = recipe.item.ItemKey;
            ItemCategory category = recipe.item.defn.category;

            Log.TrackEvent("ItemCraft", new Plist
            {
                {"category", category.ToString() },
                {"key", key2 },
				{"profession", StatsManager.Instance.CurrentProfression.ToString()}
			});
            Log.TrackGA("Item:Craft:" + category + ":" + key2);
            Singleton<Tracking.TrackingManager>.Instance.OnActivity(Tracking.ActivityType.ItemCraft);
            
			QuestEvent e = new QuestEvent("ItemCrafted", key2);
			QuestManager.Instance.ProcessEvent(e);

			// The AetherUsed quest event fires only when the pot held a positive amount under the
			// CUR_Aether key, and it carries that amount.
			if(this.ItemsInPot.TryGetValue("CUR_Aether", out UserItem ui2) && ui2.Count > 0)
            {
				e = new QuestEvent("AetherUsed", key2);
				e.parameters["amount"] = ui2.Count;
				QuestManager.Instance.ProcessEvent(e);
			}
				
			Requests.RequestManager.Instance.UserTransactionStack.End("HammerTime");
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to complete hammer time: " + e);
        }
    }


    /// <summary>
    /// Schedules the item-get panel after itemGetDelay; Great Engineer pages first switch the HUD
    /// to explorable mode and use the engineer panel. Hidden inventory items are restored and user
    /// items re-initialized before validation.
    /// </summary>
    public void Craft(CraftingCard card, Dictionary<string, UserItem> itemsUsed)
    {
        // its different for GE heavy crafting
        if (card.pageType == PageTypeUtil.CraftingPageType.GreatEngineer)
        {
			UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Explorable;
			Invoke("ShowItemGetGreatEngineer", itemGetDelay);
        }
        else
        {
			Invoke("ShowItemGetPanel", itemGetDelay);
		}

        ResetHiddenItems();

        ItemManager.Instance.InitializeUserItems();
        // Only a recipe that validates against the pot produces a package: each pot item is
        // removed by its count and the recipe item is added by its count, so a pot of 3 ore gives
        // entries −3 ore and +1 result for a single-item recipe.
        if (card.Validate(itemsUsed))
        {
			var package = new List<PackageItem>();
			foreach (var kvpair in itemsUsed)
			{
				package.Add(new PackageItem(kvpair.Value.ItemKey, -kvpair.Value.Count));
			}
			package.Add(new PackageItem(card.item.ItemKey, card.item.Count));

			ItemManager.Instance.AddPackage(new Package(package));
        }
    }

    private void ShowItemGetPanel()
    {
        // Both panels read craftingPanel.Selected, which must still be set when the delayed call
        // runs; depth 100 is assigned to the panel's UIPanel.
        ItemGetCraftingPanel = UIGamePanelManager.Instance.Show<UIItemGetPanel>(false);
        ItemGetCraftingPanel.Populate(craftingPanel.Selected.item, false, false, craftingPanel.Selected.isRepairing, craftingPanel.Selected.gotBonus);
        // Closing the panel resets the avatar animation and returns the crafting panel to the
        // recipe view.
        ItemGetCraftingPanel.OnHide = OnItemGetHide;
		ItemGetCraftingPanel.GetComponentInChildren<UIPanel>().depth = 100;
	}

	private void ShowItemGetGreatEngineer()
	{
		ItemGetEngineeringPanel = UIGamePanelManager.Instance.Show<UIItemGetEngineerPanel>(false);
		ItemGetEngineeringPanel.Populate(craftingPanel.Selected.item, craftingPanel, false, false);
		ItemGetEngineeringPanel.OnHide = ItemGetEngineeringPanel.DockWithAetherMeter;
		ItemGetEngineeringPanel.GetComponentInChildren<UIPanel>().depth = 100;

		// Re-enables the room's player camera and fades the crafting panel, matching the
		// explorable HUD mode set in Craft.
		ExplorableRoomLogic.instance.playerCamera.cam.enabled = true;
		craftingPanel.Fade();
	}

    void OnItemGetHide()
    {
		PlayCraftingAnimation("Reset");
        craftingPanel.SetView(UICraftingPanel.CraftingView.Recipe);
    }

    public void ResetHiddenItems()
    {
        UIGamePanelManager.Instance.TheHUD.UIInventory.ResetHiddenUserItems();
    }

    /// <summary>
    /// Resets the variables in CraftingArea.
    /// </summary>
    public void Reset()
    {
        // Rebuilds both dictionaries as new objects and marks every recipe ingredient undone,
        // which needs a recipe already assigned; it then clears the ready state, iterator, aether
        // flag, hammer, animator triggers, the three named coroutines, bubble, hammer panel, music
        // and collider.
        ResetHiddenItems();
		this.ItemsInPot = new Dictionary<string, UserItem>();
        this.ingredientsTodo = new Dictionary<Ingredient, bool>();
        if (recipe.ingredients != null)
            foreach (var v in recipe.ingredients)
            {
                this.ingredientsTodo.Add(v, false);
            }
        this.isReady = false;
        this.currentIngredentIterator = 0;
		AetherPaid = false;
		LoadHammer(false);

        if (this.anim != null)
        {
            this.anim.SetTrigger("Reset");
            this.anim.ResetTrigger("SingleWhack");
            this.anim.ResetTrigger("Whack");
            this.anim.ResetTrigger("Assemble");
        }
        UIGamePanelManager.Instance.TheHUD.UIAetherMeter.OverrideAetherTarget(false);
        StopCoroutine("RollMasterCrafting");
        StopCoroutine("GrowThoughtBubble");
        StopCoroutine("InitHammerTime");
        SetThoughtBubble(false);
        DisappearHammerPanel();
        Refund();
        StopAllCraftingMusic();
        EnableCollider(false);
    }

    /// <summary>
    /// Iterate the ingredent that we need in the thought bubble
    /// </summary>
    public void IterateCrafting()
    {
        // Callers reach this only after CheckIfReady returned false; in master crafting the bubble
        // stays hidden and no event is raised.
        currentIngredentIterator++;
        if (!masterCrafter)
        {
			thoughtBubble.SetIngredient(recipe.ingredients[currentIngredentIterator], false);
            this.itemRequired(BubbleImage.GetComponent<UIUserItem>().UserItem, default(Vector3));
        }
    }

    /// <summary>
    /// Used on aether bonus.
    /// </summary>
    /// <param name="amount">Amount of Aether recieved.</param>
    public void RecieveAether(int amount)
    {
        if (this.isReady)
		{
			PlayCraftingAnimation("Fail");
			return;
		}
		// Wraps the amount as a CUR_Aether item so the current ingredient can accept or reject it
		// like any other item.
		UserItem item = new UserItem("CUR_Aether", amount);
        if (!recipe.ingredients[currentIngredentIterator].UsesItem(item)) //check if we have the proper ingredent currently being rec
        {
            Debug.Log("You've used the wrong ingredient!!!");
			PlayCraftingAnimation("Fail");
			return;
        }
        UserItem used = recipe.ingredients[currentIngredentIterator].CreateItemForPot(item);
        // Unlike AddItemToCraftingPool, this uses Dictionary.Add, which throws if the pot already
        // holds an entry with the same key.
        ItemsInPot.Add(used.defn.key, used);
        if (this.ingredientsTodo.ContainsKey(recipe.ingredients[currentIngredentIterator]))
            this.ingredientsTodo[recipe.ingredients[currentIngredentIterator]] = true;

        if (CheckIfReady())
        {
            isReady = true;
            Debug.Log("ItemCraftable");
            ItemHasAllIngredents();
        }
        else
        {
            IterateCrafting();
        }
	}

	/// <summary>
	/// With no name, picks Whack or Assemble with equal odds and spawns a hand flurry at
	/// handFlurryCreationPoint; named triggers such as Fail or Complete play without the effect.
	/// Does nothing when there is no animator.
	/// </summary>
	public void PlayCraftingAnimation(string name = "")
    {
        if (!this.anim) return;

		if (string.IsNullOrEmpty(name))
        {
            name = UnityEngine.Random.value > 0.5f ? "Whack" : "Assemble";

            var fx = Instantiate(handFlurry);
            fx.transform.parent = this.handFlurryCreationPoint;
            fx.transform.localPosition = UnityEngine.Vector3.zero;
        }

        anim.SetTrigger(name);
    }

    #region Resetting (including Refund)
    /// <summary>
    /// Returns the recipe's full aether cost when AetherPaid is set; hidden inventory items are
    /// restored either way.
    /// </summary>
    public void Refund()
    {
        ResetHiddenItems();
        if (AetherPaid)
        {
            UserItem aether = ItemManager.Instance.Aether;
            int amount = Mathf.RoundToInt(recipe.AetherCost);
            ItemManager.Instance.AddItem(aether.ItemKey, amount);
        }
    }

    public void StopAllCraftingMusic()
    {
        craftingMusicCondition.TriggerConditionFail();
        hammertimeMusicCondition.TriggerConditionFail();
        successMusicCondition.TriggerConditionFail();
    }

    #endregion Resetting (including Refund)

    /// <summary>
    /// Target passed to the aether meter when master crafting starts with unpaid aether.
    /// </summary>
    public UnityEngine.Vector3 aetherGatherPosition = new UnityEngine.Vector3(0.5f,0.5f);

    #region Hammer Visual Effects
    private float tableBrightness = 0.5f;
    public MeshRenderer tableLight;
    /// <summary>
    /// Each hit sets the table brightness to 5.5 and restarts the fade; ReturnLighting then lowers
    /// it by 0.1 per call, about 20 calls until it is no longer above 3.5, each rescheduled with a
    /// near-zero delay.
    /// </summary>
    private void FlareLighting()
    {
        tableBrightness = 5.5f;
        tableLight.material.SetFloat("_Brightness", tableBrightness);
        CancelInvoke("ReturnLighting");
        Invoke("ReturnLighting", .001f);
    }

    private void ReturnLighting()
    {
        tableBrightness -= 0.1f;
        tableLight.material.SetFloat("_Brightness", tableBrightness);
        if (tableBrightness > 3.5f)
        {
            Invoke("ReturnLighting", .001f);
        }
    }

    //Sparks that fly out each time u hit the crafting table
    void ShowSparks()
    {
        // Levels up to 11 use the normal trail tilted up to ±13°; master levels use the master
        // trail with a tighter ±5°.
        if (currentItemCraftingLevel <= 11)
        {
            GameObject fireEffect = Instantiate(FireTrail);
            fireEffect.transform.position = FireSpawnPoint.position;
            float random = UnityEngine.Random.Range(-13f, 13f);
            fireEffect.transform.Rotate(0f, 0f, random);
        }
        else
        {
            GameObject fireEffect = Instantiate(FireMasterTrail);
            fireEffect.transform.position = FireSpawnPoint.position;
            float random = UnityEngine.Random.Range(-5f, 5f);
            fireEffect.transform.Rotate(0f, 0f, random);
        }
    }

    #endregion Hammer Visual Effects
}
