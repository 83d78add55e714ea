/*
 * Static helpers for sorting crafting recipes into books. A recipe's page type comes from an
 * explicit code or from its item definition, and is written to a ptype XML node; OfType picks a
 * book name for a list of recipes, and SetBookSpriteAndName looks that name up in a lazily filled
 * table of display titles and icon sprites. The string lists mirror the minor-type enums so that
 * subcategory strings can be grouped under a major type.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Item;

public class PageTypeUtil
{
	public enum CraftingPageType
	{
		Standard = 0,
		Clothes = 1, //Recipes which grant a costume piece
		SpecialClothes = 2, //Recipes which grant a costume combo such as Psalm 62, Psalm 23, etc.
		Weapons = 3,  //Recipes that grant a quest weapon
		GreatEngineer = 4 // Recipes that grant items made by the great engineer
	}

	public enum MajorTypes
	{
		Clothes,
		Weapons,
		DyePack,
		Functionals,
	}

	public enum ItemMinorTypes
	{
		Functional,
		Useable,
	}

	public enum ClothingMinorTypes
	{
		Body,
		Mask,
		Hat, 
	}

	public enum WeaponMinorTypes
	{
		Dueling,
		Hammer,
		Rifle,
		Pistol,
		Gauntlet,
	}

	public enum DyePackMinorTypes
	{
		DyePack,
	}

	//For switching
	private static List<string> FunctionalsList = new List<string>()
	{
		"Functional",
		"Useable",
	};

	private static List<string> WeaponsList = new List<string>()
	{
		"Dueling",
		"Hammer",
		"Rifle",
		"Pistol",
		"Gauntlet", 
	};

	private static List<string> ClothesList = new List<string>()
	{
		"Mask",
		"Body",
		"Hat",
	};

	private static List<string> DyesList = new List<string>()
	{
		"DyePack",
	};

	// Returns a specific page type based on the input
	public static XMLNode SetPageTypeNode(sbyte s, ItemDefn d)
	{
		CraftingPageType messageCraftingType;
		
		if (s == 0)
		{
			messageCraftingType = TestForType(d);
		}
		else
		{
			// Nonzero codes are shifted down by one, so 1 gives Standard and 5 gives
			// GreatEngineer, while 0 means the type is inferred from the definition.
			messageCraftingType = (CraftingPageType)(Convert.ToInt32(s-1));
		}
		XMLNode ptypeMessage = new XMLNode("ptype");
		// The enum name is stored as the attribute text, the same form TestForType parses back.
		ptypeMessage.SetAttribute("recipeType", messageCraftingType.ToString());
		return ptypeMessage;
	}

	public static CraftingPageType TestForType(ItemDefn i)
	{
		if (i == null || i.key == null)
			return CraftingPageType.Standard;
		
		XMLNode recipeNode = null;
		if (i != null)
			recipeNode = i.details.GetFirstNodeOfType("recipe");
		
		string recipeType = "";
		if (recipeNode != null)
		{
			XMLNode type = recipeNode.GetFirstNodeOfType("ptype");
			if (type != null)
			{
				recipeType = type.GetAttribute("recipeType");
			}
		}
		
		// An explicit recipeType in the definition's recipe/ptype node wins, and Enum.Parse throws
		// if it names no CraftingPageType member.
		if (recipeType != null && recipeType.Length > 0)
		{
			return (CraftingPageType)Enum.Parse(typeof (CraftingPageType), recipeType);
		}

		
		if (i == null || i.key == null)
			return CraftingPageType.Standard;
		
		
		//Couldn't find recipe likely an item book, we can start adding in special cases here
		if (i.key == "BODY_Psalm23" || i.key == "BODY_Psalm62" || i.key == "BODY_Psalm139")
			return CraftingPageType.SpecialClothes;

		if (i.key == "ITM_Map" || i.key == "ITM_AetherMeter" || i.key == "ITM_DreamWeaver" || i.key == "ITM_DreamWeaverComponent" || i.key =="ITM_DreamWeaver")
			return CraftingPageType.GreatEngineer;

		// Without an explicit type, the listed keys are checked first, then the item category,
		// with Standard as the fallback.
		if (i.category == ItemCategory.Clothes)
			return CraftingPageType.Clothes;
		if (i.category == ItemCategory.Weapon)
			return CraftingPageType.Weapons;
		
		
		return CraftingPageType.Standard;
	}


	public static List<string> MinorTypesWithinMajorType(MajorTypes recipeType)
	{
		switch (recipeType)
		{
		
		case (MajorTypes.Functionals):
			{
				// The shared static lists are returned themselves, so any change a caller makes
				// affects every later call.
				return FunctionalsList;
			}
		case (MajorTypes.Clothes):
			{
				return ClothesList;
			}
		case (MajorTypes.Weapons):
			{
				return WeaponsList;
			}
		case (MajorTypes.DyePack):
			{
				return DyesList;
				
			}
		default:
			{
				Debug.LogError(recipeType + " unaccounted for.");
				return null;
				
			}
		}
	}


	public static Dictionary<string,string[]> BookTitlesIcons = new Dictionary<string, string[]>();
	private static bool dictionaryInit = false;

	public static bool ReturnSeenState(Dictionary<string, List<UserItem>> RecipeList)
	{
		foreach(KeyValuePair<string, List<UserItem>> kvp in RecipeList)
		{
			// The result is true only when every list is fully seen, and an empty dictionary or
			// empty list counts as seen.
			if (!ReturnSeenState(kvp.Value))
				return false;
		}
		return true;
	}
	
	public static bool ReturnSeenState(List<UserItem> RecipeList)
	{
		if (RecipeList.Count > 0)
		{
			foreach ( UserItem item in RecipeList)
			{
				if (!item.IsSeen)
					return false;
			}
			return true;		
		}
		return true;
	}
	
	public static string OfType(List<UserItem> Recipes)
	{
		if (UICraftingPanel.OneBook)
			return "Recipes";
		if (Recipes.Count <= 0)
			return "Recipes";
		string type = Recipes[0].defn.subCategory;
		// If every recipe shares one subcategory, that subcategory is the book name; at the first
		// mismatch, the first recipe's subcategory picks the major group. For example, Hammer and
		// Pistol give Weapons, two Hammers give Hammer, and an unlisted first subcategory gives
		// DyePack.
		foreach (UserItem I in Recipes)
		{
			if (type != I.defn.subCategory)
			{
				if (FunctionalsList.Contains(type))
					return "Items";
				else if (WeaponsList.Contains(type))
					return "Weapons";
				else if(ClothesList.Contains(type))
					return "Clothes";
				else
					return "DyePack";
			}
		}
		return Recipes[0].defn.subCategory;
	}


	private static void InitIconsDictionary()
	{
		// The flag keeps Add from running twice, which would throw on the duplicate keys.
		if (!dictionaryInit)
		{
			// Each key is a book name, such as those OfType returns, mapped to a display title and
			// an icon sprite name.
			BookTitlesIcons.Add("Clothes", new string[2]{"CLOTHING","UI_CRF_Clothing"});
			BookTitlesIcons.Add("DyePack", new string[2]{"DYES","UI_CRF_Dye"});
			BookTitlesIcons.Add("Items", new string[2]{"GADGETS","UI_CRF_Items"});
			BookTitlesIcons.Add("Weapons", new string[2]{"WEAPONS","UI_CRF_Weapons"});
			BookTitlesIcons.Add("Recipes", new string[2]{"RECIPES",""});
			BookTitlesIcons.Add("Mask", new string[2]{"MASKS","UI_CRF_GogglesMask"});
			BookTitlesIcons.Add("Hat", new string[2]{"HATS","UI_CRF_Hats"});
			BookTitlesIcons.Add("Body", new string[2]{"CLOTHING","UI_CRF_Costumes"});
			BookTitlesIcons.Add("Functional", new string[2]{"OLD TECH","UI_CRF_Items"});
			BookTitlesIcons.Add("Useable", new string[2]{"GADGETS","UI_CRF_Items"});
			BookTitlesIcons.Add("Hammer", new string[2]{"HAMMERS","UI_CRF_Hammers"});
			BookTitlesIcons.Add("Dueling", new string[2]{"DUELLING","UI_CRF_Dueling"});
			BookTitlesIcons.Add("Pistol", new string[2]{"PISTOLS","UI_CRF_Pistols"});
			BookTitlesIcons.Add("Rifle", new string[2]{"RIFLES","UI_CRF_Rifles"});
			BookTitlesIcons.Add("Gauntlet", new string[2]{"GAUNTLETS","UI_CRF_Gauntlets"});

			dictionaryInit = true;
		}
	}
	

	
	public static void SetBookSpriteAndName(string bookType, TextMesh bookTitle, UISprite bookIcon)
	{
		InitIconsDictionary();
		if (BookTitlesIcons.ContainsKey(bookType))
		{
			// Index 0 is the title text and index 1 is the sprite name.
			string[] temp = BookTitlesIcons[bookType];
			bookTitle.text = temp[0];
			bookIcon.spriteName = temp[1];
		}
		else
			Debug.LogError(bookType + " not accounted for.");
		
	}

}
