/*
 * Turns a list of recipe user items into page objects under a UITable, one page per frame through
 * a coroutine, and picks each page prefab from the type of the item the recipe crafts. Each new
 * page is filled through RecipePageController, announced through recipePageCreated and kept in
 * items. That list later drives the availability refreshes, the level-up checks and ClearItems.
 * Recipes with no definition, or with neither a recipe node nor a craft node, get no page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Item;

/// <summary>
/// This Controller will hold the information associated with the Crafting blueprint Items (Recipe  Items) of the gear.
/// This script has the capability for the spawning of each blueprint contained on the gear for a visual representation
/// of the Recipe/Blueprint. This works with a master controller than in-turn sizes and positions each blueprint when
/// a different piece of gear is selected.
/// </summary>
public class RecipePageMasterController : MonoBehaviour
{

    public delegate void RecipeCreated(RecipePageController page);
    /// <summary>
    /// Starts as an empty delegate, so it can be raised with no null check when nobody has
    /// subscribed.
    /// </summary>
    public event RecipeCreated recipePageCreated = delegate { };
    
    public GameObject craftingIndexController;

    public GameObject PageStandard;
    public GameObject PageWeapons;
    public GameObject PageClothes;
    public GameObject PageSpecialClothes;
    public GameObject PageGreatEngineer;
    public GameObject PlaceHolderParypusSheet;
    public GameObject FocusPoint;
    public Dictionary<string, GameObject> FocusPointsIndex = new Dictionary<string, GameObject>();

    public List<Item.UserItem> Source;

    
    public string SubCategory = "";

    private int distanceBetweenPositions = 50;

    public List<GameObject> items;

    public GameObject table;

    public UICraftingPanel UICP;

    bool viewingWeapons;




    public void ShowRecipes(List<Item.UserItem> recipes)
    {
        StartCoroutine(ConstructPages(recipes));
    }


    IEnumerator ConstructPages(List<Item.UserItem> list)
    {
        // Builds one page, waits for the end of the frame, and after the first pass centres the
        // scroll view on items[0] if any page exists. If the first recipe was skipped, no centring
        // happens.
        for (int i = 0; i < list.Count; i++)
        {
            CreateElement(list[i], i);
            yield return new WaitForEndOfFrame();
            if (i == 0 && items.Count > 0)
                GetComponentInChildren<UICenterOnChild>().CenterOn(items[0].transform);
        }
        yield return null;
    }

    void CreateElement(Item.UserItem item, int pos)
    {
        if (item == null || item.defn == null)
            return;

        GameObject newPage = ReturnPage(item);

        if (newPage == null)
        {
            Debug.LogError("The UserItem: " + item + " ran into issues during construction. Check that it has a target.   Skipping build on this object.");
            return;
        }

        // Pages are named by ReturnLetterFromNumber(pos), the index in the incoming list, so
        // skipped recipes leave gaps in the letters.
        newPage.name = ReturnLetterFromNumber(pos) + " Crafting Page  ";

        var rc = newPage.GetComponent<RecipePageController>();

        // The card is generated before the craftable check, and both run before subscribers are
        // notified.
        rc.GenerateCraftCard(item, UICP);
                
        rc.CheckCraftableStatus();

        recipePageCreated(rc);

        // The table is repositioned after parenting so the new page takes its place in the layout.
        table.transform.AddChild(newPage.transform);
        table.GetComponent<UITable>().Reposition();

        items.Add(newPage);
    }

    GameObject ReturnPage(Item.UserItem i)
	{
		// Looks for a recipe node and falls back to a craft node. It then replaces i with a new
		// UserItem of the target key and amount (default 1), so the page type comes from the
		// crafted item, not the recipe.
		var recipeNode = i.defn.details.GetFirstNodeOfType("recipe");

		if (recipeNode == null) {
			recipeNode = i.defn.details.GetFirstNodeOfType ("craft");
			Debug.LogError ("Getting item details looking for craft type possibly old item " + i.defn.key);
		}
		if (recipeNode == null)
			return null;
		i = new Item.UserItem(recipeNode.GetString("target"),	recipeNode.GetInteger("amount", 1)); //need to do this to show the crafted item... either recipe or item


		var pageType = PageTypeUtil.TestForType (i.defn);

		// Types are tested in order: GreatEngineer, SpecialClothes, Clothes, Weapons. Anything
		// else uses the standard prefab. Each instance's recipe.pageType is set to match.
		if (pageType == PageTypeUtil.CraftingPageType.GreatEngineer) {
			var GreatEngineerPageVersion = Instantiate (PageGreatEngineer);
			GreatEngineerPageVersion.GetComponent<RecipePageController> ().recipe.pageType = PageTypeUtil.CraftingPageType.GreatEngineer;
			return GreatEngineerPageVersion;
		}

		if (pageType == PageTypeUtil.CraftingPageType.SpecialClothes) {
			var specialClothesPageVersion = Instantiate (PageSpecialClothes);
			specialClothesPageVersion.GetComponent<RecipePageController> ().recipe.pageType = PageTypeUtil.CraftingPageType.SpecialClothes;
			return specialClothesPageVersion;
		}

		if (pageType == PageTypeUtil.CraftingPageType.Clothes) {
            var clothesPageVersion = Instantiate(PageClothes);
            clothesPageVersion.GetComponent<RecipePageController>().recipe.pageType = PageTypeUtil.CraftingPageType.Clothes;
            return clothesPageVersion;
        }

        if (pageType == PageTypeUtil.CraftingPageType.Weapons){
            var weaponPageVersion = Instantiate(PageWeapons);
            weaponPageVersion.GetComponent<RecipePageController>().recipe.pageType = PageTypeUtil.CraftingPageType.Weapons;
            return weaponPageVersion;
        }

        var standardPageVersion = Instantiate(PageStandard);
        standardPageVersion.GetComponent<RecipePageController>().recipe.pageType = PageTypeUtil.CraftingPageType.Standard;
        return standardPageVersion;
    }
    /// <summary>
    /// maxValue is 26, so timesOver is always 1. Indexes 0 to 25 give A to Z, and any index from 26
    /// up gives one Z followed by the letter for index mod 26. For example, 27 gives ZB and 52
    /// gives ZA.
    /// </summary>
    private string ReturnLetterFromNumber(int index)
    {
        var retVal = "";
        var maxValue = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Length;
        var timesOver = Mathf.RoundToInt((float)maxValue / 26);
        if (index >= maxValue)
        {
            for (int i = 0; i < timesOver; i++)
            {
                retVal += "Z";
            }
        }
        retVal += ("ABCDEFGHIJKLMNOPQRSTUVWXYZ"[(index % maxValue)]).ToString();
        return retVal;
    }

    public void ClearItems()
    {
        // Destroys every page through NGUITools, then starts a new empty list.
        for (int i = 0; i < items.Count; i++)
        {
            NGUITools.Destroy(items[i]);
        }
        items.Clear();
        items = new List<GameObject>();
    }

    public void AssessIngredentsOfRecipesForAvailability()
    {
        // Refreshes every ingredient controller under this object first, then rechecks each page's
        // craftable status so the buttons match the new availability.
        var subControllers = GetComponentsInChildren<CraftingIngredentController>();
        foreach (var controller in subControllers)
        {
            controller.AssessAndShowAvailability();

        }
        for (int i = 0; i < items.Count; i++)
        {
            var rpc = items[i].GetComponent<RecipePageController>();
            if (rpc != null)
                rpc.CheckCraftableStatus();
        }

    }

    public void AssessRecipesForAnyLevelUps()
    {
        // Re-runs the level check on each page that has a RecipePageController, playing a level-up
        // on any page whose actual level has moved ahead.
        for (int i = 0; i < items.Count; i++)
        {
            var rpc = items[i].GetComponent<RecipePageController>();
            if (rpc)
            {
                rpc.CheckCraftingLevel();
            }
        }
    }    

    /// <summary>
    /// Sorts by category name, then by subcategory only when both are non-empty, then by ascending
    /// orderValue, then by name. For example, two items in the same category with subcategories "A"
    /// and empty skip the subcategory step and are compared by orderValue.
    /// </summary>
    private class SortMethod : IComparer<Item.UserItem>
    {
        public int Compare(Item.UserItem a, Item.UserItem b)
        {
            var c = string.Compare(a.defn.category.ToString(), b.defn.category.ToString());

            if (c == 0)
            {
                var d = 0;

                if (!string.IsNullOrEmpty(a.defn.subCategory) && !string.IsNullOrEmpty(b.defn.subCategory))
                {
                    d = string.Compare(a.defn.subCategory, b.defn.subCategory);
                }
                if (d == 0)
                {
                    if (a.defn.orderValue < b.defn.orderValue) return -1;
                    if (a.defn.orderValue > b.defn.orderValue) return 1;
                    return string.Compare(a.defn.name, b.defn.name);
                }
                else
                {
                    return d;
                }
            }
            return c;
        }
    }
}
