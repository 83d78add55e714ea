/*
 * Builds an index page of the crafting screen: a header title and icon chosen from a category
 * string, and one well per recipe item cloned from a prefab. Each well receives this controller so
 * that, when clicked, it can reach the recipe page master controller held here. CreateIndexPage is
 * the entry point, and Start only fills the master controller reference when the inspector left it
 * empty.
 */
using UnityEngine;
using Item;
using System.Collections.Generic;

public class CraftingIndexController : MonoBehaviour {

	public RecipePageMasterController recipePageMasterController;

	public UISprite IndexIconSprite;
	public UILabel IndexTitleIcon;

	public GameObject well;
	public GameObject wellCenterPoint;

	public CraftingIngredentController ingredentController;

	void Start () {
		if(!recipePageMasterController)
		{
			// Searches this object and its parents, so without an assigned reference the page must
			// sit under a RecipePageMasterController.
			recipePageMasterController = GetComponentInParent<RecipePageMasterController>();

		}
	}

	public void CreateIndexPage(List<Item.UserItem> list, string type){
		SetIconImage(type);

		foreach(var item in list){
			// NGUITools.AddChild instantiates the well prefab under the centre point, one per list
			// entry in order; earlier wells are not removed, so a second call adds more.
			GameObject g = NGUITools.AddChild(wellCenterPoint,well);

			CraftingIndexWell c = g.GetComponent<CraftingIndexWell>();

			c.CreateWell(item, this);

		}
	}

	private void SetIconImage(string type){
		Debug.Log("switch type == "+type);

		// Matching is exact and case-sensitive: "Clothes" and "Body" both show CLOTHING but with
		// different sprites, and any unlisted string is logged and titled "Unknown".
		switch (type) {
		case "Clothes":
			IndexTitleIcon.text = "CLOTHING";
			IndexIconSprite.spriteName = "UI_CRF_Clothes";
			break;
		case "DyePack":
			IndexTitleIcon.text = "DYES";
			IndexIconSprite.spriteName = "UI_CRF_Dye";
			break;
		case "Items":
			IndexTitleIcon.text = "ITEMS";
			IndexIconSprite.spriteName = "UI_CRF_Items";
			break;
		case "Weapons":
			IndexTitleIcon.text = "WEAPONS";
			IndexIconSprite.spriteName = "UI_CRF_Weapons";
			break;
		case "Recipes":
			IndexTitleIcon.text = "RECIPES";
			IndexIconSprite.spriteName = "";
			break;
		case "Mask":
			IndexTitleIcon.text = "MASKS";
			IndexIconSprite.spriteName = "UI_CRF_GogglesMask";
			break;
		case "Hat":
			IndexTitleIcon.text = "HATS";
			IndexIconSprite.spriteName = "UI_CRF_Hats";
			break;
		case "Body":
			IndexTitleIcon.text = "CLOTHING";
			IndexIconSprite.spriteName = "UI_CRF_Clothing";
			break;
		case "Functional":
			IndexTitleIcon.text = "FUNCTIONAL";
			IndexIconSprite.spriteName = "UI_CRF_Items";
			break;
		case "Useable":
			IndexTitleIcon.text = "USEABLE";
			IndexIconSprite.spriteName = "UI_CRF_Items";
			break;
		case "Hammer":
			IndexTitleIcon.text = "HAMMERS";
			IndexIconSprite.spriteName = "UI_CRF_Hammers";
			break;
		case "Dueling":
			IndexTitleIcon.text = "Duelling";
			IndexIconSprite.spriteName = "UI_CRF_Dueling";
			break;		
		case "Pistol":
			IndexTitleIcon.text = "Pistols";
			IndexIconSprite.spriteName = "UI_CRF_Pistols";
			break;
		case "Rifle":
			IndexTitleIcon.text = "Rifles";
			IndexIconSprite.spriteName = "UI_CRF_Rifles";
			break;
		case "Gauntlet":
			IndexTitleIcon.text = "GAUNTLETS";
			IndexIconSprite.spriteName = "UI_CRF_Gauntlets";
			break;
		default:
			Debug.Log("Unaccounted for"+type);
			IndexTitleIcon.text = "Unknown";
			IndexIconSprite.spriteName = "";
			break;
		}
	}




}
