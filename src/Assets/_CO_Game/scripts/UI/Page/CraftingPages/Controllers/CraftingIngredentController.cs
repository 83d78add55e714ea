/*
 * Displays one crafting ingredient slot, whose icon, count, spinning ring and colours show whether
 * the player has that ingredient. SetIngredient stores the ingredient and sets the icon by
 * ingredient kind, and AssessAndShowAvailability later rechecks the stored ingredient and
 * recolours through SetItemAvailability. Theme colours come from the page type of the enclosing
 * master controller. Pressing the slot with the secondary action while the scroll view is still
 * opens an item description panel and disables dragging until that panel hides.
 */
using UnityEngine;
using System.Collections.Generic;
using Item;
using Requests;

public class CraftingIngredentController : MonoBehaviour {
	public GameObject titleGameObject;

	public UISprite ingredentIcon;
	public UISprite ingredentIconBackground;
	public UISprite ingredentCountBackground;
	public Spin itemSpin;
	public bool itemAvailable = false;

	public UILabel itemTitle;
	public UILabel itemCount;

	/// <summary>
	/// Looked up on every read, so the slot must be under a CraftingIngredentMasterController
	/// whenever a theme colour is needed.
	/// </summary>
	PageTypeUtil.CraftingPageType type{
		get 
		{
			return GetComponentInParent<CraftingIngredentMasterController>().PageType;
		}

	}

	private Ingredient CraftingIngredent;

	public Color prescribedColor{
		get	
		{
			return ColorHelper.ProvideColorThemeForCraftingPage(type);
		}
	}

	public UIUserItem Item
	{
		get
		{
			return this.GetComponentInChildren<UIUserItem>();
		}
	}
	
	/// <summary>
	/// Available: the ring spins at -0.2 rotations per second on z and backgrounds take the page
	/// colour. Unavailable: the ring stops and everything goes grey, except the count, which turns
	/// red when an icon background exists.
	/// </summary>
	public void SetItemAvailability(bool state) {

		this.itemAvailable = state;
		if(itemAvailable) {

			if(itemSpin != null) {
				itemSpin.rotationsPerSecond = new Vector3(0,0,-0.2f);
				itemSpin.enabled = true;
			}
			if(itemCount != null){
				itemCount.color = Color.black;
				ingredentCountBackground.color = prescribedColor;
			}
			if(ingredentIconBackground != null){
				ingredentIconBackground.color = prescribedColor;
				SetTeethColorAvailable(true);
			}
			if(Item != null){
				Item.ShowIcon();
			}
		}else{
			if(itemSpin != null) {
				itemSpin.enabled = false;
			}
			if(itemCount != null){
				itemCount.color = unavailableColor;
			}
			if(ingredentIconBackground != null){
				// This block also writes the count background and the count label, overriding the
				// grey count set just above.
				ingredentCountBackground.color = unavailableColor;
				ingredentIconBackground.color = unavailableColor;
				itemCount.color = redUnavailableColor;
				SetTeethColorAvailable(false);
			}
		}
	}

	Color unavailableColor = new Color(0.6823f, 0.6823f, 0.6823f);
	Color redUnavailableColor = new Color(178/255f, 0, 0);

	private void SetTeethColorAvailable(bool b){
		Color c = b ? prescribedColor : unavailableColor;

		if(itemSpin != null && itemSpin.gameObject != null) {
			UISprite[] components = itemSpin.gameObject.GetComponentsInChildren<UISprite>();
			foreach(var component in components) {
				component.color = c;
			}
		}
	}

	public bool AssessAndShowAvailability()
	{
		// A slot with no ingredient reports false and leaves its visuals untouched, so an empty
		// slot makes the master's all-ingredients flag false.
		if (CraftingIngredent != null) {
			SetItemAvailability(CraftingIngredent.PlayerHas());
			return CraftingIngredent.PlayerHas();
		} else
			return false;
	}

	public void UnsetWeaponIcon()
	{
		ingredentIcon.spriteName = "";
	}

	public void SetIngredient(Ingredient ingredient, bool hide=false)
	{
		if(ingredentIconBackground){
			ingredentCountBackground.enabled = true;
		}

		ingredentIcon.spriteName = "";

		// Stored before the Item check, so AssessAndShowAvailability still works when the slot has
		// no UIUserItem child.
		this.CraftingIngredent = ingredient;

		if (this.Item == null)
			return;
		
		this.Item.ShowIcon();
		this.GetComponentInChildren<UITexture>().SetDirty();
		this.GetComponentInChildren<UITexture>().alpha = 1;
		SetItemAvailability(ingredient.PlayerHas());
		// Reset here so that only an aether ingredient leaves the flag set.
		requestingAether = false;

		if (ingredient is IngredientItem) {
			this.Item.SetItem(((IngredientItem)ingredient).item, false, false, Requests.RequestType.UITextureBundleCritical, false);
			if(itemTitle != null) {
				itemTitle.text = ((IngredientItem)ingredient).item.defn.name;
			}
		} else if (ingredient is IngredientItemType) {
			string type = ((IngredientItemType)ingredient).itemType;
			List<string> strings = new List<string>();
			strings.Add(type);

			// Keeps the player's weapons whose subcategory matches the required type; the first
			// match's key replaces the displayed item's key.
			var initialUserItems = ItemManager.FilterUserItemsBySubcategory(ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), ItemCategory.Weapon), strings);

			if (initialUserItems.Count > 0 && this.Item != null && this.Item.UserItem != null && this.Item.UserItem.ItemKey != null)
			{
				this.Item.UserItem.ItemKey = initialUserItems[0].ItemKey;
			}


			ingredentIcon.spriteName = ItemTypeToSpriteName(type);

			if(ingredentCountBackground){
				ingredentCountBackground.enabled = false;
			}

			if(itemCount){
				itemCount.enabled = false;
			}
		} else if (ingredient is IngredientAether) {

			// Show the Aether icon
			Debug.Log("ingredent is ingredent aether hiding icon");
			this.Item.HideIcon();
			ingredentIcon.spriteName = "UI_HUD_AetherIcon";
			requestingAether = true;
		}

		if(hide) {
			this.Item.HideIcon();
		}
	}
	
	private string ItemTypeToSpriteName(string type){
		switch(type) {
		case "Hammer":
			return("UI_CRF_WPN_Hammer");
		case "Dueling":
			return("UI_CRF_WPN_Dueling");
		case "Pistol":
			return("UI_CRF_WPN_Pistol");
		case "Rifle":
			return("UI_CRF_WPN_Rifle");
		case "Gauntlet":
			return("UI_CRF_WPN_Gauntlet");
		default:
			Debug.LogError("ItemType not accounted for - no image will show for item weapon");
			return null;
		}
	}

	private bool requestingAether = false;
	public bool RequestingAether()
	{
		return requestingAether;
	}

	void Update() {
		// Re-checked every frame while held, so a secondary action arriving after the press still
		// opens the panel; zero horizontal momentum keeps a drag from opening it.
		if(panel == null && (isDown) && InputManager.Instance.HasSecondaryActionOccurred() && dragScrollview.scrollView.currentMomentum.x == 0)
			Show();
	}

	bool isDown = false;
	bool colorPrescribed = false;

	public UIDragScrollView dragScrollview;
	
	void Start() {
		dragScrollview = this.GetComponent<UIDragScrollView>();
	}
	
	void OnPress(bool down) {
		isDown = down;

		if (dragScrollview == null)
			dragScrollview = this.GetComponent<UIDragScrollView>();

		if(InputManager.Instance.HasSecondaryActionOccurred() && dragScrollview.scrollView.currentMomentum.x == 0 && panel == null && down) {
			Show();
		}
	}
	
	/// <summary>
	/// Non-null while a description panel is open; it blocks a second panel and is cleared by
	/// OnHide.
	/// </summary>
	UIItemDescriptionPanel panel = null;
	
	void Show() {
		if (this.Item.UserItem != null && this.Item.UserItem.defn != null)
		{
			panel = UIGamePanelManager.Instance.Show<UIItemDescriptionPanel>(false);
			panel.Populate(this.Item.UserItem.defn);
			panel.OnHide = OnHide;
			// Dragging is disabled so the list cannot scroll under the panel; OnHide turns it back
			// on.
			dragScrollview.enabled = false;
		}
	}

	void OnHide() {
		panel = null;
		dragScrollview.enabled = true;
	}



}
