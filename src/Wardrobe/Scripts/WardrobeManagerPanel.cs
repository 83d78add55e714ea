/*
 * Runs the wardrobe screen. Show copies the player's avatar config onto a separate wardrobe avatar
 * and turns off the room camera. It then starts coroutines that wait for that avatar to load
 * before caching its renderers, equipped items and base colors. ChangeAvatar checks requirements
 * and repeats, stores the item in its slot field and in currentConfig, then SaveAvatar pushes the
 * config to the in-game, HUD and wardrobe avatars and reruns setup. ItemDyed writes dye colors
 * into the item's XML details, saves, and paints all three avatars. The per-slot base colors are
 * shared state that the reset and restore methods read back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WardrobeManagerPanel : UIGamePanel
{
	/// <summary>
	/// Filled by LocateAvatars during Show; the save and color methods dereference them, so Show
	/// must run first.
	/// </summary>
	private VisualAvatar InGameAvatar;
	private VisualAvatar AvatarInTopLeftCorner;

	/// <summary>
	/// This is the version of the player avatar used in the wardrobe.
	/// </summary>
	public VisualAvatar WardrobeAvatar;

	/// <summary>
	/// The config the player currently has in use.
	/// </summary>
	private string playersAvatarConfig;

	public WardrobeSpraycan SprayCan;
	public WardrobeAvatarRotation AvatarRotation;
	public WardrobePointsManager wardrobePointsManager;

	/// <summary>
	/// Null means the slot is empty. SetupRenderers reloads these from currentConfig, and SetSlot
	/// sets them when equipping.
	/// </summary>
	public Item.UserItem currentlyEquippedHat = null;
	public Item.UserItem currentlyEquippedMask = null;
	public Item.UserItem currentlyEquippedBody = null;

	public Animator WardrobeLight;
	public Animator WardrobeAvatarAnimator;
	
	public TweenPosition RemoveHatTween;
	public TweenPosition RemoveMaskTween;

	public Renderer HatRenderer;
	public Renderer MaskRenderer;
	public Renderer BodyRenderer;

	public delegate void OnClothingChanged(AvatarConfig.EquipableSlots slot, Item.UserItem item);
	/// <summary>
	/// Static, so listeners hear changes from any panel instance; UnequipItem passes a null item.
	/// </summary>
	public static OnClothingChanged onClothingChanged;

	// Custom colors
	public Color baseColorHatPrimary
	{
		// Both hat properties only wrap the public m-prefixed fields, so either name reads and
		// writes the same value.
		get { return mBaseColorHatPrimary; }
		set { mBaseColorHatPrimary = value; }
	}
	public Color baseColorHatSecondary
	{
		get { return mBaseColorHatSecondary; }
		set { mBaseColorHatSecondary = value; }
	}

	public Color mBaseColorHatPrimary = Color.clear;
	public Color mBaseColorHatSecondary = Color.clear;

	/// <summary>
	/// These stay clear until EstablishBaseColors, SetSlot or a dye writes them.
	/// </summary>
	public Color baseColorCostumePrimary = Color.clear;
	public Color baseColorCostumeSecondary = Color.clear;

	public Color baseColorMaskPrimary = Color.clear;
	public Color baseColorMaskSecondary = Color.clear;

	public Color colorHat;
	public Color colorCostume;
	public Color colorMask;

	public AvatarConfig currentConfig;
	public ParticleSystem LoadingParticles;

    //Gives us an indication of whether the wardrobe poster is on or off and changes in the lightAnimator accordingly
    bool lightState = false;

	public override void Show()
	{
		base.Show();

		// locate avatars in the game
		UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Customization;
		// Runs before anything in Show that colors or saves, since those use the two located
		// avatars.
		LocateAvatars();

		currentConfig = GameCore.Instance.PlayerAvatarConfig;

		// use an exact copy of the player's avatar
		WardrobeAvatar.ChangePc(currentConfig.ToString(), false);
		// Keeps the config string as it was when the panel opened.
		playersAvatarConfig = currentConfig.ToString();

		// Both coroutines poll WardrobeAvatar.Ready on their own, so neither reads renderers from
		// a half-loaded avatar.
		StartCoroutine(SetupRenderers());
		StartCoroutine(EstablishBaseColors());
		
		if(ExplorableRoomLogic.instance)
		{
			// The room camera is off while the wardrobe is shown; Hide turns it back on before the
			// base hide.
			ExplorableRoomLogic.instance.playerCamera.cam.enabled = false;
		}
	}

	public override void Hide()
	{
		if(ExplorableRoomLogic.instance)
		{
			ExplorableRoomLogic.instance.playerCamera.cam.enabled = true;
		}

		base.Hide();
	}
	
	/// <summary>
	/// Find the avatars at runtime.
	/// </summary>
	private void LocateAvatars()
	{
		// If no object is named LocalPlayer, Find returns null and this line throws.
		InGameAvatar = GameObject.Find("LocalPlayer").GetComponentInChildren<VisualAvatar>();
		AvatarInTopLeftCorner = UIGamePanelManager.Instance.TheHUD.Communicator.GetComponent<UICommunicator>().Avatar;
	}

	/// <summary>
	/// Waits at end of frame until the avatar is loaded, then copies the _Color2 and _Color3
	/// material colors of each equipped slot into the primary and secondary base colors. Missing
	/// properties leave the old value. CheckIfSlotIsEquipped also plays remove-button tweens, and
	/// it returns true for Body in every case, so body colors are always read.
	/// </summary>
	IEnumerator EstablishBaseColors()
	{
		while (WardrobeAvatar.Ready == false)
		{
			yield return new WaitForEndOfFrame();
		}

		if (CheckIfSlotIsEquipped(VisualAvatar.AttachmentSlot.Body))
		{
			if(WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Body).GetComponent<Renderer>().material.HasProperty("_Color2"))
				baseColorCostumePrimary = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Body).GetComponent<Renderer>().material.GetColor("_Color2");
			
			if(WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Body).GetComponent<Renderer>().material.HasProperty("_Color3"))
				baseColorCostumeSecondary = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Body).GetComponent<Renderer>().material.GetColor("_Color3");
		}

		if (CheckIfSlotIsEquipped(VisualAvatar.AttachmentSlot.Mask))
		{
			if(WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Mask).GetComponent<Renderer>().material.HasProperty("_Color2"))
				baseColorMaskPrimary = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Mask).GetComponent<Renderer>().material.GetColor("_Color2");
			if(WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Mask).GetComponent<Renderer>().material.HasProperty("_Color3"))
				baseColorMaskSecondary = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Mask).GetComponent<Renderer>().material.GetColor("_Color3");
		}

		if (CheckIfSlotIsEquipped(VisualAvatar.AttachmentSlot.Hat))
		{
			if(WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Hat).GetComponent<Renderer>().material.HasProperty("_Color2"))
				baseColorHatPrimary = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Hat).GetComponent<Renderer>().material.GetColor("_Color2");
			if(WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Hat).GetComponent<Renderer>().material.HasProperty("_Color3"))
				baseColorHatSecondary = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Hat).GetComponent<Renderer>().material.GetColor("_Color3");
		}
	}

	/// <summary>
	/// Helper coroutine to assign the layers of the wardrobe avatar.
	/// </summary>
	/// <returns>The renderers.</returns>
	IEnumerator SetupRenderers()
	{
		// The particles act as a loading indicator from here until Ready.
		LoadingParticles.Clear();
		LoadingParticles.Play();

		while (WardrobeAvatar.Ready == false)
		{
			yield return new WaitForEndOfFrame();
		}

		LoadingParticles.Stop();

		// Cached so ResetColor can repaint without looking renderers up again.
		HatRenderer = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Hat);
		MaskRenderer = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Mask);
		BodyRenderer = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Body);

		// Read back from the config, so after SaveAvatar these match what was saved.
		currentlyEquippedHat = ReturnClothing(AvatarConfig.EquipableSlots.Hat, currentConfig);
		currentlyEquippedMask = ReturnClothing(AvatarConfig.EquipableSlots.Mask, currentConfig);
		currentlyEquippedBody = ReturnClothing(AvatarConfig.EquipableSlots.Body, currentConfig);

		// Runs after Ready so child objects created while loading are included in the layer
		// change.
		ForceRefreshOfLayer();

		WardrobeAvatarAnimator = WardrobeAvatar.GetComponentInChildren<Animator>();
		CheckIfSlotIsEquipped();

		AnimateWardrobeAvatar();
	}

	void ForceRefreshOfLayer()
	{
		WardrobeAvatar.gameObject.layer = 10;
		foreach (Transform t in WardrobeAvatar.GetComponentsInChildren<Transform>())
		{
			t.gameObject.layer = 10;
		}
	}

	/// <summary>
	/// Returns null when the config has no entry for the slot.
	/// </summary>
	public static Item.UserItem ReturnClothing(AvatarConfig.EquipableSlots slot, AvatarConfig config)
	{
		Item.UserItem userItem;

		if (config.itemSlots.TryGetValue(slot, out userItem))
		{
			return userItem;
		}

		return null;
	}

	/// <summary>
	/// Does nothing for an empty slot. Otherwise stores both colors as Color.ToString text in clr1
	/// and clr2, updates the item manager with count 1, and calls SaveAvatar, which rebuilds all
	/// three avatars from currentConfig.
	/// </summary>
	public void SetColorInUserItemDetails(VisualAvatar.AttachmentSlot a, Color colorPrimary, Color colorSecondary)
	{
		Item.UserItem ui = GetSlot(a);

		if (ui == null)
			return;
		
		XMLNode detailsXml = ui.Details;

		Debug.Log("Setting attributes for" + ui.ItemKey);
		Debug.Log("Setting attributes for" + colorPrimary);
		Debug.Log("Setting attributes for" + colorSecondary);

		detailsXml.SetAttribute("clr1", colorPrimary.ToString());
		detailsXml.SetAttribute("clr2", colorSecondary.ToString());

		ui.SetDetails(detailsXml);

		Item.ItemManager.Instance.UpdateItem(ui.defn.key, 1, detailsXml);

		SaveAvatar();
	}

	public void ItemDyed(VisualAvatar.AttachmentSlot a, Renderer r, Color colorPrimary, Color colorSecondary)
	{
		// Details and save come first; the wardrobe color, base colors and the all-avatar pass
		// follow.
		SetColorInUserItemDetails(a, colorPrimary, colorSecondary);

		// set wardrobe avatar only
		// avatarInTopLeft, avatarInGame already changed by Save
		WardrobeAvatar.SetColorOfAvatarMaterial(a, colorPrimary, colorSecondary);
		
		// apply base color as well
		SetBaseColor(a, colorPrimary, colorSecondary);
		
		ApplyColorToAllAvatars(a, colorPrimary, colorSecondary);
	}

	/// <summary>
	/// Whatever avatar is passed, this first resets the wardrobe avatar's mask and hat to their
	/// base colors. The body is not reset.
	/// </summary>
	public void ApplyColorToIndividualAvatar(VisualAvatar avatar, VisualAvatar.AttachmentSlot a, Color colorPrimary, Color colorSecondary)
	{
		// reset colors
		WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Mask, baseColorMaskPrimary, baseColorMaskSecondary);
		WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Hat, baseColorHatPrimary, baseColorHatSecondary);
		
		avatar.SetColorOfAvatarMaterial(a, colorPrimary, colorSecondary);
	}

    /// <summary>
    /// Also updates the slot's base colors. A slot other than Hat, Mask or Body colors nothing, but
    /// GameCore still saves.
    /// </summary>
    public void ApplyColorToAllAvatars(VisualAvatar.AttachmentSlot a, Color colorPrimary, Color colorSecondary)
    {
		// set the color of the renderer corresponding to the attachment point to colorToSet
		switch (a)
		{
			case VisualAvatar.AttachmentSlot.Hat:
			baseColorHatPrimary = colorPrimary;
			baseColorHatSecondary = colorSecondary;

			WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Hat, colorPrimary, colorSecondary);
			AvatarInTopLeftCorner.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Hat, colorPrimary, colorSecondary);
			InGameAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Hat, colorPrimary, colorSecondary);
			break;

			case VisualAvatar.AttachmentSlot.Mask:
			baseColorMaskPrimary = colorPrimary;
			baseColorMaskSecondary = colorSecondary;

			WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Mask, colorPrimary, colorSecondary);
			AvatarInTopLeftCorner.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Mask, colorPrimary, colorSecondary);
			InGameAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Mask, colorPrimary, colorSecondary);
			break;

			case VisualAvatar.AttachmentSlot.Body:
			baseColorCostumePrimary = colorPrimary;
			baseColorCostumeSecondary = colorSecondary;

			WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Body, colorPrimary, colorSecondary);
			AvatarInTopLeftCorner.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Body, colorPrimary, colorSecondary);
			InGameAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Body, colorPrimary, colorSecondary);
			break;
		}

		GameCore.Instance.SaveAvatar();
	}

	public void ApplyColorToAllAvatars(VisualAvatar.AttachmentSlot a, List<Color> ColorSet)
	{
		// The list must hold at least two colors.
		ApplyColorToAllAvatars(a, ColorSet[0], ColorSet[1]);
	}

	/// <summary>
	/// Pushes currentConfig to all three avatars and restarts SetupRenderers, which waits for Ready
	/// again. Unlike Show and Hide, it does not check ExplorableRoomLogic.instance for null.
	/// </summary>
	public void SaveAvatar()
    {
        AvatarInTopLeftCorner.ChangePc(currentConfig);
        InGameAvatar.ChangePc(currentConfig);
        WardrobeAvatar.ChangePc(currentConfig);

        StartCoroutine(SetupRenderers());
        ExplorableRoomLogic.instance.localPlayer.ChangeAvatar(currentConfig.ToString());      
    }

    /// <summary>
    /// Stops with a notification when requirements fail, and stops silently for a null definition
    /// or for the item already in its slot. A subCategory that is not an EquipableSlots name makes
    /// Enum.Parse throw after SetSlot has already run.
    /// </summary>
    public void ChangeAvatar(Item.UserItem item)
    {
		if (item.defn != null)
		{
			string error = "";

			// Check to see if the player meets the requirements.
			if (item.defn.checkRequirements(out error) == false)
			{
				UIGamePanelManager.Instance.Show<GenericNotificationPanel>(true).Populate("Cannot Equip", error, null, null, true);
				Debug.LogError("ITEMEQUIP: " + error);
				return;
			}
		}

		if (item.defn == null)
			return;

        //first we check if the item equipped and the item that is trying to be equipped are not the same, if they are, then do nothing.

		switch(item.defn.subCategory)
		{
			case("Hat"):
			if (currentlyEquippedHat != null && currentlyEquippedHat.ItemKey == item.ItemKey)
				return;
			break;
			case("Mask"):
			if (currentlyEquippedMask != null && currentlyEquippedMask.ItemKey == item.ItemKey)
				return;
			break;
			case("Body"):
			if (currentlyEquippedBody != null && currentlyEquippedBody.ItemKey == item.ItemKey)
				return;
			break;
		}

		// SetSlot runs before the config changes, so analytics compare against the previous item.
		SetSlot(item);

        currentConfig.EquipItem((AvatarConfig.EquipableSlots)Enum.Parse(typeof(AvatarConfig.EquipableSlots), item.defn.subCategory), item);

        SaveAvatar();

		if (onClothingChanged != null)
		{
			// Listeners get the slot parsed from subCategory, the same as EquipItem.
			onClothingChanged((AvatarConfig.EquipableSlots)Enum.Parse(typeof(AvatarConfig.EquipableSlots), item.defn.subCategory), item);
		}

		CheckIfSlotIsEquipped();
		AnimateWardrobeAvatar();

		//SOUND
		AudioService.Instance.UI.PlayUIAudio("GiveItem", 0f);

		//Here we control for specific sounds attached to items in the iconSheets.xml that confirm to the standard <keyName>:<soundName> e.g PFA_BlueLEDPants:GiveBlues
		string UISoundKey = string.IsNullOrEmpty(item.defn.soundKey) ? AudioService.Instance.SFX.GetDefaultItemSound(item.defn) : item.defn.soundKey;
		AudioService.Instance.SFX.RequestAndPlaySound(UISoundKey, this.transform, 1f, 0f, 1f, false);

		StatsManager.Instance.ForceRefreshUserStats();

		// Both coroutines wait for the avatar reload started by SaveAvatar, so the completion
		// sound and base colors follow the new outfit.
		StartCoroutine(PlayAvatarChangingCompleteSound());
		StartCoroutine(EstablishBaseColors());
	}

	/// <summary>
	/// Listeners get a null item. The slot fields are refreshed from the config once SetupRenderers
	/// sees the avatar ready.
	/// </summary>
	public void UnequipItem(AvatarConfig.EquipableSlots slot)
	{
		currentConfig.UnequipItem(slot);
		SaveAvatar();

		if (onClothingChanged != null)
		{
			onClothingChanged(slot, null);
		}

		StartCoroutine(SetupRenderers());
	}

	/// <summary>
	/// Only hat and mask have remove buttons.
	/// </summary>
	public void CheckIfSlotIsEquipped()
	{
		CheckIfSlotIsEquipped(VisualAvatar.AttachmentSlot.Hat);
		CheckIfSlotIsEquipped(VisualAvatar.AttachmentSlot.Mask);
	}

	// returns true if item is equipped
	public bool CheckIfSlotIsEquipped(VisualAvatar.AttachmentSlot slot)
	{
		switch (slot)
		{
			case (VisualAvatar.AttachmentSlot.Hat):
				if (currentlyEquippedHat == null)
				{
	                HideRemoveItemsButton(VisualAvatar.AttachmentSlot.Hat, false);
					return false;					
				}
				break;
			case (VisualAvatar.AttachmentSlot.Mask):
				if (currentlyEquippedMask == null)
				{
					HideRemoveItemsButton(VisualAvatar.AttachmentSlot.Mask, false);
					return false;
                }

		        break;
		}
        
        HideRemoveItemsButton(slot, true);
        return true;
	}

    /// <summary>
    /// An empty slot (b false) plays the tween forward, a filled one plays it in reverse; slots
    /// other than mask and hat do nothing.
    /// </summary>
    private void HideRemoveItemsButton(VisualAvatar.AttachmentSlot slot, bool b)
    {
        if (slot == VisualAvatar.AttachmentSlot.Mask)
        {
            if (b == false)
            {
                RemoveMaskTween.PlayForward();
            }
            else
            {
                RemoveMaskTween.PlayReverse();
            }
        }

        if (slot == VisualAvatar.AttachmentSlot.Hat)
        {
            if (b == false)
                RemoveHatTween.PlayForward();
            else
                RemoveHatTween.PlayReverse();
        }
    }

	/// <summary>
	/// An unknown subCategory stores nothing. An item without its own color keeps the slot's
	/// previous base colors.
	/// </summary>
	private void SetSlot(Item.UserItem item)
	{
        bool differentItem = false;

		switch (item.defn.subCategory)
		{
			case ("Hat"):
				// differentItem is set only when a previous item with another definition key was
				// equipped, so equipping into an empty slot is not tracked.
				if (currentlyEquippedHat != null && currentlyEquippedHat.defn.key != item.defn.key) differentItem = true;

				currentlyEquippedHat = item;
                if (ColorHelper.CheckIfItemHasColor(item))
                {
                    baseColorHatPrimary = ColorHelper.GetColorFromItemDefn(item)[0];
                    baseColorHatSecondary = ColorHelper.GetColorFromItemDefn(item)[1];

                }
                break;

			case ("Mask"):
                if (currentlyEquippedMask != null && currentlyEquippedMask.defn.key != item.defn.key) differentItem = true;

                currentlyEquippedMask = item;
                if (ColorHelper.CheckIfItemHasColor(item))
                {
                    baseColorMaskPrimary = ColorHelper.GetColorFromItemDefn(item)[0];
                    baseColorMaskSecondary = ColorHelper.GetColorFromItemDefn(item)[1];
                }
                break;

			case ("Body"):
                if (currentlyEquippedBody != null && currentlyEquippedBody.defn.key != item.defn.key) differentItem = true;

                currentlyEquippedBody = item;
                if (ColorHelper.CheckIfItemHasColor(item))
                {
                    baseColorCostumePrimary = ColorHelper.GetColorFromItemDefn(item)[0];
                    baseColorCostumeSecondary = ColorHelper.GetColorFromItemDefn(item)[1];
                }
                break;
		}

        if (differentItem)
        {
            // track item equip
            string category = item.defn.category.ToString();
            string id = item.defn.key;

            // The context carries category, key and profession for the WardrobeEquip event; GA
            // gets a colon-joined path.
            Plist context = new Plist();
            context.Add("category", category);
            context.Add("key", id);
            context.Add("profession", StatsManager.Instance.CurrentProfression.ToString());

            Log.TrackEvent("WardrobeEquip", context);
            Log.TrackGA("Wardrobe:Equip:" + category + ":" + id);

            // Quests!
            Singleton<Tracking.TrackingManager>.Instance.OnActivity(Tracking.ActivityType.ItemEquip);
        }
	}

	private Item.UserItem GetSlot(VisualAvatar.AttachmentSlot a)
	{
		switch(a)
		{
			case(VisualAvatar.AttachmentSlot.Hat):
				return currentlyEquippedHat;
			case(VisualAvatar.AttachmentSlot.Mask):
				return currentlyEquippedMask;
			case(VisualAvatar.AttachmentSlot.Body):
				return currentlyEquippedBody;
		}
		// Slots other than Hat, Mask and Body have no item.
		return null;
	}

	public void ResetColor()
	{
		// Uses the renderers cached by the last SetupRenderers run.
		WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Hat, HatRenderer, baseColorHatPrimary, baseColorHatSecondary);
		WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Mask, MaskRenderer, baseColorMaskPrimary, baseColorMaskSecondary);
		WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Body, BodyRenderer, baseColorCostumePrimary, baseColorCostumeSecondary);
	}

	public List<Color> DyeItemToColor(Item.UserItem i)
	{
		return ColorHelper.ItemToColor(i);
	}

	/// <summary>
	/// A null item gives false; a non-null item with a null defn would throw.
	/// </summary>
	public bool CheckIfItemCategoryIsType(Item.UserItem ui, Item.ItemCategory type = Item.ItemCategory.DyePack)
	{
		if (ui != null)
			if (ui.defn.category == type)
				return true;
		return false;
	}

	/// <summary>
	/// The Color arguments pass through 8-bit channels here: a channel of 1.0 becomes 255 and back
	/// to 1.0, while values in between snap to steps of 1/255.
	/// </summary>
	public void SetBaseColor(VisualAvatar.AttachmentSlot a, Color32 color, Color32 colorSecondary)
	{
		switch (a)
		{
			case VisualAvatar.AttachmentSlot.Hat:
				baseColorHatPrimary = color;
				baseColorHatSecondary = colorSecondary;
				break;
			case VisualAvatar.AttachmentSlot.Mask:
				baseColorMaskPrimary = color;
				baseColorMaskSecondary = colorSecondary;
				break;
			case VisualAvatar.AttachmentSlot.Body:
				baseColorCostumePrimary = color;
				baseColorCostumeSecondary = colorSecondary;
				break;
		}
	}

	/// <summary>
	/// Returns the primary color only; an unknown slot logs an error and gives white.
	/// </summary>
	public Color GetBaseColor(VisualAvatar.AttachmentSlot a)
	{
		switch (a)
		{
			case VisualAvatar.AttachmentSlot.Hat:
				return baseColorHatPrimary;
			case VisualAvatar.AttachmentSlot.Mask:
				return baseColorMaskPrimary;
			case VisualAvatar.AttachmentSlot.Body:
				return baseColorCostumePrimary;
			default:
				Debug.LogError("Attachment point not recognized.");
				return Color.white;
		}
	}

	/// <summary>
	/// primary picks the first color, otherwise the second; unknown slots log and give white.
	/// </summary>
	public Color GetBaseColor(VisualAvatar.AttachmentSlot a, bool primary)
	{
		switch (a)
		{
			case VisualAvatar.AttachmentSlot.Hat:
				if(primary)
					return baseColorHatPrimary;
				else
					return baseColorHatSecondary;
			case VisualAvatar.AttachmentSlot.Mask:
				if(primary)
					return baseColorMaskPrimary;
				else
					return baseColorMaskSecondary;
			case VisualAvatar.AttachmentSlot.Body:
				if(primary)
					return baseColorCostumePrimary;
				else
					return baseColorCostumeSecondary;
			default:
				Debug.LogError("Attachment point not recognized.");
				return Color.white;
		}
	}
	/// <summary>
	/// Animates the wardrobe avatar.
	/// </summary>
	public void AnimateWardrobeAvatar()
	{
        // Uses the animator found by an earlier SetupRenderers run; ChangeAvatar calls this before
        // the new run finishes.
        WardrobeAvatarAnimator.SetTrigger("ShowOff");
    }

    public void SwitchOnLight(bool on)
    {
        // Only sends the bool to the animator when the state changes.
        if (lightState != on)
        {
            WardrobeLight.SetBool("LightOn", on);
            lightState = on;
        }
    }

	private IEnumerator PlayAvatarChangingCompleteSound()
	{
		while (WardrobeAvatar.Ready == false)
		{
			// yield null rechecks every frame, unlike the end-of-frame waits used elsewhere.
			yield return null;
		}

		AudioService.Instance.SFX.PlaySound("SND_Wardrobe_DyingComplete", transform, 1f, 0f, true);
	}
}
