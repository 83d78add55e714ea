using Bundles;
using Item;
using Requests;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
[System.Serializable]
public class RecipeList
{
    public List<string> itemKeys;

}
/// <summary>
/// Shows recipes of one category, taken from level rewards, as widgets in a grid. The detail panel
/// is also spawned into that grid.
/// </summary>
public class UIRecipeBoardPanel : UIGamePanel
{
    public UIWidget widgetPrefab; //recipe details shown on main screen
    public UIGrid widgetHolder;//grid on the main screen to contain recipes as we add them
    public UIRecipeBoardDetail detailPanelPrefab;

    public UIButton leftButton;
    public UIButton rightButton;

    int currentPageIndex = 0;
    public int maxDistanceFromLevel = 1;

    public List<RecipeList> recipesOnBoard;
    public UILabel boardTitle;

    public int maxRecipesOnBoard;
    public int maxRecipesOnPage;

    public ItemCategory BoardCategory = ItemCategory.DyePack;

    public TextAsset CharLevels;

    void Start()
    {

    }
    void Initalize()
    {
        if (this.widgetHolder == null || this.widgetPrefab == null)
        {
            Debug.LogError("WidgetHolder or WidgetPrefab is null");
            return;
        }

        // Scans from the player's current level with a fixed target of 6 recipes.
        var recipesToPopulate = FetchBoardList(StatsManager.Instance.CurrentLevel, 6);

        this.SetBoardTitle();
        this.PopulatePage(recipesToPopulate);
    }
    public void RemoteStart()
    {
        Initalize();
    }
    /// <summary>
    /// Adds one widget per entry without clearing earlier ones, so a second call adds a second set.
    /// Each widget gets the level where its recipe was found, and claimable stays false.
    /// </summary>
    public void PopulatePage(Dictionary<ItemDefn, int> pages)
    {
        foreach (var page in pages)
        {
            var widget = NGUITools.AddChild(this.widgetHolder.gameObject, this.widgetPrefab.gameObject).GetComponent<UIRecipeBoardWidget>();
            widget.PopulateWithRecipeData(page.Key, page.Value);
        }
    }

    public void DisplayRecipeData(ItemDefn itemDefn, UIRecipeBoardWidget widget)
    {
        // The detail panel is parented to the same grid as the recipe widgets.
        var recipeBoard = NGUITools.AddChild(this.widgetHolder.gameObject, this.detailPanelPrefab.gameObject).GetComponent<UIRecipeBoardDetail>();
        recipeBoard.PopulateWithRecipeData(itemDefn, widget);

    }

    void SetBoardTitle()
    {
        // The title is the enum name plus " BOARD"; for example, DyePack gives "DyePack BOARD".
        boardTitle.text = BoardCategory.ToString() + " BOARD";
    }

    // fetches the recipe list for the board from the cached level data
    Dictionary<ItemDefn, int> FetchBoardList(int currentLevel, int numberOfRecipesNeeded)
    {
        //make a copy of our parameters
        int level = currentLevel;
        // Maps each recipe to the level index where it was found. The loop runs while the count is
        // at most the target, so a target of 6 stops only at 7 or more recipes. It also stops when
        // the level reaches 50, so a start at 50 or above returns an empty map.
        Dictionary<Item.ItemDefn, int> recipesDictionary = new Dictionary<ItemDefn, int>();

        //keep looking through each level until we have enough 
        while (recipesDictionary.Count <= numberOfRecipesNeeded)
        {
            //break if we are beyond our available levels
            if (level >= 50)
                break;

            //load level
            var levelData = StatsManager.Instance.GetCachedLevelData(level);
            //skip this level if levelData returned null.
            if (levelData == null)
            {
                // Missing level data skips that level; it does not end the scan.
                UnityEngine.Debug.LogError("skipping "+ level);
                level++;
                continue;
            }

            UnityEngine.Debug.LogError("Checking level    " +level);
            UnityEngine.Debug.LogError("Checking contents    " + levelData.Rewards);

            //return item packages with the recipe suffix
            var itemPackages = levelData.ReturnRewardsAsPackage();

            //get userItem
            var recipesUserItemsList = itemPackages.CopyToUserItemList();

            //keep only the items that belong to this board's category
            var recipesForthisBoardLocated = FilterRecipesByType(recipesUserItemsList, this.BoardCategory);

            foreach(var recipe in recipesForthisBoardLocated)
            {
                // Dictionary.Add throws when the same definition is already a key, for example if
                // it is found at two levels.
                recipesDictionary.Add(recipe, level);
            }

            level++;

            recipesForthisBoardLocated.Clear();
        }

        return recipesDictionary;
    }

    /// <summary>
    /// Returns the items for which GetUserItem gives null, in input order.
    /// </summary>
    List<ItemDefn> RemoveAllOwnedRecipes(List<ItemDefn> itemList)
    {
        //compare each item in the list to the items list in item manager. if the user owns all of the recipes remove it from this list
        List<ItemDefn> ownedItems = new List<ItemDefn>();

        foreach (var item in itemList)
        {
            var ItemInstore = ItemManager.Instance.GetUserItem(item.key);

            if (ItemInstore == null)
            {
                ownedItems.Add(item);
            }
        }
        //ownedItems is all recipes in this itemPackage not present in itemmanager.
        return ownedItems;
    }

    List<ItemDefn> GetOnlyRecipes(List<ItemDefn> itemList)
    {
        //keep only the items in the recipe category
        var recipesOnly = new List<ItemDefn>();

        foreach(var item in itemList)
        {
            if(item.category == ItemCategory.Recipe)
            {
                recipesOnly.Add(item);
            }
        }

        return recipesOnly;
    }
    //filter items by the board category
    //This method is overloaded to handle UserItem and ItemDefn
    List<ItemDefn> FilterRecipesByType(List<UserItem> recipes, ItemCategory boardCategory)
    {
        // Unwraps each UserItem to its definition before the shared filter.
        List<ItemDefn> newList = new List<ItemDefn>();
        foreach(UserItem item in recipes)
        {
            newList.Add(item.defn);
        }

        return FilterRecipesByType(newList, boardCategory);
    }

    List<ItemDefn> FilterRecipesByType(List<ItemDefn> recipes, ItemCategory boardCategory)
    {
        List<ItemDefn> newList = new List<ItemDefn>();

        foreach(var recipe in recipes)
        {
            // Exact, case-sensitive match of subCategory against the enum's name.
            if(recipe.subCategory == boardCategory.ToString())
            {
                newList.Add(recipe);
            }
        }
        return newList;
    }
}
