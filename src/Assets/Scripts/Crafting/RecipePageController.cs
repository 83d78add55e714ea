/*
 * Builds one crafting recipe page. GenerateCraftCard wraps a user item in a CraftingCard, fills
 * the title, icon and attack descriptions, then runs CheckCraftingLevel and Setup. Setup places
 * the ingredients into the master ingredient controller's slots, and CheckCraftableStatus uses
 * aether, ingredients, ownership, durability and the stack limit to decide whether the craft
 * button is locked and what its label says. The shown and actual crafting levels are stored as the
 * string attributes "shownLevel" and "actualLevel" on the recipe item's details, and a level-up
 * plays when the shown level is behind the actual one. Most methods read the recipe field, so
 * GenerateCraftCard must run before the level and status checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Item;
using UnityEngine;

[ExecuteInEditMode]
public class RecipePageController : MonoBehaviour
{
	public UICenterOnChild centerOnChild;
	public UICraftingPanel uiCraftingPanel;
	public CraftSelectedButton craftSelectedButton;
	public CraftingRegalController RegalController;

	public UISprite CraftableButton;
	public UISprite CraftableButtonOutlay;

	public UILabel CraftableLabel;
	public UILabel DurabilityLabel;

	public CraftingCard recipe;

	public GameObject AetherGameObject;
	public UILabel AetherCost;

	public GameObject NewRecipeIcon;
	public GameObject LockedButtonSprite;

	public UIUserItem UIUserItem;

	public string UserItemKey = "GNT_AcidSprayer_Recipe";

	public BattleUIAttackDescription StandardAttackDescription;
	public BattleUIAttackDescription SpecialAttackDescription;

	public Item.UserItem PageUserItem = null;

	[SerializeField]
	UILabel title;
	[SerializeField]
	UILabel description;

	[SerializeField]
	public CraftingIngredentMasterController masterIngredentController;


	public List<CraftingIngredentController> ItemIngredentSlots = new List<CraftingIngredentController>();


	/// <summary>
	/// A grey of 175/255 (about 0.686) on each channel, used for the craft label when the page is
	/// locked or at the stack limit.
	/// </summary>
	private Color ColorUnavailable = new Color (175/255f, 175/255f, 175/255f);

	public void AssessIngredentAvailability(){
		masterIngredentController.AssessAvailabiltyOfIngredents ();
	}

	public void GenerateCraftCard (Item.UserItem userItem, UICraftingPanel uiCrafting)
	{
		uiCraftingPanel = uiCrafting;
		recipe = new CraftingCard (userItem);
		// If the card has no item, definition or name, the method logs and stops here, after
		// storing only the panel and the card.
		if (recipe.item == null || recipe.item.defn == null || recipe.item.defn.name == null) {
			Debug.LogError (recipe.ToString () + " causing issues");
			return;
		}
        this.UIUserItem.SetItem(recipe.item, false, false, global::Requests.RequestType.UITextureBundleCritical, false);

		title.text = recipe.item.defn.name;

		CheckCraftingLevel ();
		Setup (recipe);
		// An unseen item shows the new-recipe icon and is passed back to the item manager with a
		// true flag.
		if (!userItem.IsSeen) {
			NewRecipeIcon.SetActive (true);
			Item.ItemManager.Instance.UpdateItem (userItem.ItemKey, userItem.Count,true);

		} else {
			NewRecipeIcon.SetActive (false);
		}

		// For a members-only recipe, a player whose "membership" variable is false gets no craft
		// button and the label "Get Membership".
		if (userItem.MemberOnly && !GameCore.Instance.LocalUser.GetVariable ("membership").GetBoolValue ()) {
			CraftableButton.gameObject.SetActive (false);
			CraftableLabel.text = "Get Membership";
		}

		// Only weapon pages build the normal and special attack descriptions, and only when the
		// definition has battle behaviour.
		if (recipe.pageType == PageTypeUtil.CraftingPageType.Weapons) {
			if (recipe.item == null || recipe.item.defn == null || recipe.item.defn.BattleBehaviour == null) {
				Debug.LogError (recipe.item.ItemKey + " does not contain battle behaviour info. ");
				return;
			}
			StandardAttackDescription.Create (recipe.item.defn.BattleBehaviour.NormalAction, "NORMAL", false);
			SpecialAttackDescription.Create (recipe.item.defn.BattleBehaviour.SpecialAction, "SPECIAL", false);
		}
	}

	/// <summary>
	/// Clothes, special-clothes and Great Engineer pages with any actual level show the full regal
	/// and play no animation. Other pages start the regal at the stored shown level. For example,
	/// shown 2 and actual 3 plays LevelUp(3) and stores "3", so the next call finds the levels
	/// equal and plays nothing.
	/// </summary>
	public void CheckCraftingLevel() {
		if (showSpecialRegal(recipe.pageType) )
			RegalController.ShowFullRegal();
		else {
			var shownLevel = GetShownCraftingLevel (recipe.recipeItem);
			var actualLevel = GetActualCraftingLevel (recipe.recipeItem);

			RegalController.SetPreviousExperienceLevel(shownLevel);
			if(shownLevel < actualLevel)
			{
				RegalController.LevelUp(actualLevel);
				UpdateShownLevel(actualLevel);
			}
		}
	}

	void UpdateShownLevel(int level)
	{
		if (recipe == null || recipe.recipeItem == null) {
			Debug.LogWarning("Recipe null");
			return;
		}

		// Sends the item's details to the item manager, then writes the new level as a string
		// attribute on that same details object.
		var userItem = recipe.recipeItem; 
		var details = userItem.Details;
		Item.ItemManager.Instance.UpdateItem(userItem.ItemKey, userItem.Count, details);
		details.SetAttribute("shownLevel", level + "");
	}

	bool showSpecialRegal(PageTypeUtil.CraftingPageType pageType)
	{
		// Returns true only when the page type is Clothes, SpecialClothes or GreatEngineer and the
		// recipe item's actual level is above zero. The check reads recipe.pageType.
		if(recipe.pageType == PageTypeUtil.CraftingPageType.Clothes || recipe.pageType == PageTypeUtil.CraftingPageType.SpecialClothes || recipe.pageType == PageTypeUtil.CraftingPageType.GreatEngineer)
		{
			if(GetActualCraftingLevel(recipe.recipeItem) > 0)
				return true;
		}
		return false;
	}


	void DisableCenterOnChild() {
		// Cancels any pending Invoke of itself, turns centering off, unsubscribes from onFinished
		// so the handler runs once, and sends the recipe item's details to the item manager.
		CancelInvoke ("DisableCenterOnChild");
		centerOnChild.enabled = false;
		centerOnChild.onFinished -= DisableCenterOnChild;
		var userItem = recipe.recipeItem;
		var details = userItem.Details;
		Item.ItemManager.Instance.UpdateItem(userItem.ItemKey, userItem.Count, details);
	}

	public int GetShownCraftingLevel(Item.UserItem userItem = null){
		// The item must not be null. A missing or non-numeric shownLevel gives 0, because TryParse
		// sets its out value to 0 when parsing fails.
		var details = userItem.Details;
		int level = 0;
		Int32.TryParse (details.GetAttribute ("shownLevel"), out level); 
		return level;
	}

	public int GetActualCraftingLevel (UserItem userItem = null)
    {
        // Parses the actualLevel attribute the same way as the shown level, so absent or invalid
        // text reads as 0.
        var details = userItem.Details;
        int level = 0;
        Int32.TryParse(details.GetAttribute("actualLevel"), out level);
        return level;
    }

	public void Setup(CraftingCard c)
    {
        title.text = recipe.item.defn.name;

		description.text = recipe.item.defn.description;

		CheckCraftableStatus();

		// Only IngredientItem and IngredientItemType entries take slots, filled from slot 0 with
		// no gaps. For example, three ingredients where the second is another kind fill slots 0
		// and 1, while PositionIngredents was given the full count of three.
		var position = 0;
		masterIngredentController.SetPageType (c.pageType);
		masterIngredentController.PositionIngredents (c.ingredients.Count);
		foreach (var ingredient in recipe.ingredients) {
			if (ingredient is IngredientItem || ingredient is IngredientItemType) {
				masterIngredentController.craftingIngredentControllers [position].gameObject.SetActive (true);
				masterIngredentController.craftingIngredentControllers [position].SetIngredient (ingredient);
				position ++;
			}
		}

		// Hides each entry of ItemIngredentSlots at or beyond the number of slots filled above.
		for (int i = position; i < ItemIngredentSlots.Count; i++) 
			ItemIngredentSlots[i].gameObject.SetActive (false);

		SetupAether ();
		// The craft button receives the card, the panel and whether the player holds all the
		// ingredients.
		craftSelectedButton.Setup (c, uiCraftingPanel, c.PlayerHasIngredients);
    }

	void SetupAether() {
		// The aether row is visible only when the cost is positive.
		if (recipe.AetherCost > 0) {
			AetherGameObject.SetActive (true);
		}
		if (recipe.AetherCost <= 0) {
			AetherGameObject.SetActive (false);
		}
			
		AetherCost.text = recipe.AetherCost.ToString ();
		// If the player lacks the aether, its ingredient controller is marked unavailable and the
		// cost text turns dark red; otherwise the text is black.
		if (!recipe.PlayerHasAether) {
			AetherGameObject.GetComponent<CraftingIngredentController> ().SetItemAvailability (false);
			AetherCost.color = new Color32 (146, 22, 22, 255);
		} 
		else {
			AetherCost.color = Color.black;
		}
	}


	public void CheckCraftableStatus()
	{
		SetupAether ();

		SetCraftableStatus (recipe.PlayerHasIngredients, recipe);
	}

	public void SetCraftableStatus(bool set, CraftingCard c)
	{
		//Special Case for Repairing Gear
		Item.UserItem ownedItem = Item.ItemManager.Instance.GetUserItem (c.item.ItemKey);
		if (DurabilityLabel != null) {
			DurabilityLabel.text = "";
		}
		if (ownedItem != null && DurabilityLabel != null && ownedItem.Count > 0) {
			bool isDurable = ownedItem.defn.statBonuses.ContainsKey (Item.ItemDefn.DurabilityLabel);
			bool repairable = false;
			if (isDurable) {
				// When the details hold no Durability value, the item counts as fully intact, at
				// the maximum taken from its stat bonuses.
				var current = ownedItem.Details.GetInteger ("Durability") ?? ownedItem.defn.statBonuses [Item.ItemDefn.DurabilityLabel];
				var max = ownedItem.defn.statBonuses [Item.ItemDefn.DurabilityLabel];

				DurabilityLabel.text = "" + current + "/" + max;
				// The share of durability to restore, clamped to 0..1. For example, current 30 of
				// max 100 gives 0.7, which is then multiplied by the Repair stat modifier before
				// being passed to the card.
				float repairedPercentage = Mathf.Clamp01 (1f - (float)current/(float)max);
				if (current < max) {
					CraftableLabel.text = "REPAIR";
					repairable = true;
					LockedButtonSprite.SetActive (false);
					craftSelectedButton.SetCraftable (true);
				}
				repairedPercentage *= StatsManager.Instance.GetStatModifier (StatsManager.Stat.Repair);
				c.SetAsRepairable (repairable, repairedPercentage);
			}

			// An owned item at or above the definition's maxAmount that cannot be repaired shows
			// MAX and locks the button; a damaged owned item stays craftable as a repair.
			if(ownedItem.Count >= ownedItem.defn.maxAmount && !repairable) {
				CraftableLabel.text = "MAX";
				CraftableLabel.color = ColorUnavailable;
				LockedButtonSprite.SetActive (true);
				craftSelectedButton.SetCraftable (false);
			}
		} else if (set) {
				LockedButtonSprite.SetActive (false);
				craftSelectedButton.SetCraftable (true);
		} 
		else {
				LockedButtonSprite.SetActive (true);
				craftSelectedButton.SetCraftable (false);
				CraftableLabel.color = ColorUnavailable;
		}
		// In recipes-only mode the button outlay is hidden regardless of the status set above.
		if(uiCraftingPanel.CurrentMode == UICraftingPanel.CraftingMode.RecipesOnly)
			CraftableButtonOutlay.gameObject.SetActive (false);
	}



	bool PlayerHas(Item.UserItem item)
    {
        // SingleOrDefault throws InvalidOperationException if more than one owned entry has this
        // definition key. The player needs at least the item's Count.
        Item.UserItem playerItem = Item.ItemManager.Instance.UserItemsToList().SingleOrDefault(x => x.defn != null && x.defn.key == item.defn.key);

        if(playerItem != null && playerItem.Count >= item.Count)
        {
            return true;
        }
        return false;
    }
}
