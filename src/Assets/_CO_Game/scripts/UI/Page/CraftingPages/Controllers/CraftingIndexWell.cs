/*
 * Fills one index well from a recipe: the label shows the crafted item's name, the stored key is
 * the recipe's definition key, and each ingredient is shown in the ingredient slot at the same
 * position. Slots are hidden and cleared first, so a well can be refilled with a recipe that has
 * fewer ingredients. Clicking the well enables centring on the focus point that the master
 * controller holds under that key.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftingIndexWell : MonoBehaviour {

	private CraftingIndexController controller;
	public List<CraftingIngredentController> craftingIngredentControllers = new List<CraftingIngredentController>();
	public string key = "";
	public Item.UserItem userItem;

	public UILabel ItemLabel;

	public void CreateWell(Item.UserItem item, CraftingIndexController c){
		CraftingCard card = new CraftingCard(item);
		CreateWell(card, c);
	}

	public void CreateWell(CraftingCard recipe, CraftingIndexController c){
		key = recipe.recipeItem.defn.key;
		ItemLabel.text = recipe.item.defn.name;
		controller = c;
		userItem = recipe.recipeItem;
		int i = 0;

		for(int j = 0; j < craftingIngredentControllers.Count; j++){
			craftingIngredentControllers[j].ingredentIconBackground.color = Color.clear;
			craftingIngredentControllers[j].gameObject.SetActive(false);
		}

		// Ingredient i goes into slot i, so the prefab needs at least as many slots as the recipe
		// has ingredients. An item-type ingredient only gets a weapon sprite here, and its slot
		// stays inactive because nothing in that branch activates it.
		foreach (Ingredient ingredent in recipe.ingredients) {
			craftingIngredentControllers[i].ingredentIcon.spriteName = "";
			if(ingredent is IngredientItem){
				craftingIngredentControllers[i].gameObject.SetActive(true);
				craftingIngredentControllers[i].ingredentIconBackground.gameObject.SetActive(true);
				craftingIngredentControllers[i].SetIngredient(ingredent, false);
			}

			if(ingredent is IngredientItemType){
				string type = (ingredent as IngredientItemType).itemType;

				craftingIngredentControllers[i].ingredentIcon.spriteName = ItemTypeToSpriteName(type);
			}

			if(ingredent is IngredientAether){
				craftingIngredentControllers[i].gameObject.SetActive(true);
				craftingIngredentControllers[i].ingredentIconBackground.gameObject.SetActive(true);
					Debug.Log("setting as aether state == "+ (ingredent.PlayerHas()).ToString());
				craftingIngredentControllers[i].ingredentIcon.spriteName = "UI_HUD_AetherIcon";
				craftingIngredentControllers[i].SetItemAvailability(ingredent.PlayerHas());
			}
			i++;
		}


	}

	/// <summary>
	/// Unknown types log an error and return null as the sprite name.
	/// </summary>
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

	private void OnClick(){
		Debug.Log("Click event "+key);

		// Uses the controller passed to CreateWell, so OnClick depends on CreateWell having run.
		controller.recipePageMasterController.FocusPointsIndex[key].GetComponent<UICenterOnChild>().enabled = true;
	}




}
