/*
 * Runs the crafting screen. On Show it locks the player, switches the HUD to crafting mode, groups
 * the player's recipe items into books and picks between a single-book and a multi-book view; on
 * Hide it undoes this and refunds the crafting area. Recipes are collected per major type by
 * BuildOutRecipes into the Recipes dictionary, and their total sets the static OneBook flag that
 * Show, ShowCraftingBooks and BooksView read. SetView moves between the Books, Recipe and Crafting
 * views, reconfigures the shared left and right scroll buttons, and raises onCraftingChange, which
 * Hide also raises with "off".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bundles;
using Item;
using Jboy;
using QuestSystem;
using Rooms;
using Rooms.Ftue;
using SplineGameObject;
using Transition;

public class UICraftingPanel : UIGamePanel
{
    #region ***** Delegates *****

    public delegate void ViewUpdateHandler( string state );

    #endregion
    #region ***** Events *****
    /// <summary>
    /// Fires with the lowercase state name passed to CraftingStateChange: "books", "recipes",
    /// "crafting" or "off".
    /// </summary>
    public event ViewUpdateHandler onCraftingChange = delegate { };
    #endregion


    public enum CraftingView
    {
        Books,
        Recipe,
        Crafting
    }

    public enum CraftingMode
    {
        Full,
        RecipesOnly
    }

    /// <summary>
    /// RecipesOnly makes Show deactivate the CraftingScene object; Full leaves it as it is.
    /// </summary>
    public CraftingMode CurrentMode { get; set; }

    public Animator CraftingAnim;

    public UITable CraftingBooksUITable;
    public UICraftingPanel.CraftingView craftingView;
    public TweenAlpha BGFillTweenAlpha;
    public TweenAlpha BGFillTweenAlphaBooks;

    public UICenterOnChild centerOnChildBooks;
    public UICenterOnChild centerOnChildRecipes;

    public const int masterCraftingLevel = 12;
    /// <summary>
    /// A recipe total at or below this makes OneBook true; see the numberOfRecipes setter.
    /// </summary>
    public const int bookSplitPoint = 12;

    public AnimationCurve c;

    /// <summary>
    /// Plays the background fill tween forward when true and in reverse when false; FadeBG forwards
    /// straight here.
    /// </summary>
    public void FadeOutBGFill(bool fade)
    {
        if (fade)
        {
            BGFillTweenAlpha.PlayForward();
        }
        else
        {
            BGFillTweenAlpha.PlayReverse();
        }
    }

    /// <summary>
    /// Same as FadeOutBGFill but for the books-view tween: RecipesView plays it forward, while
    /// BooksView and ToCraftingView play it in reverse.
    /// </summary>
    public void FadeOutBGFillForBooks(bool fade)
    {
        if (fade)
        {
            BGFillTweenAlphaBooks.PlayForward();
        }
        else
        {
            BGFillTweenAlphaBooks.PlayReverse();
        }
    }



    #region ***** Editor *****



    public GameObject ScrollViewRecipes;
    public GameObject ScrollViewCraftingBooks;
    public GameObject CraftingCamera;    
    public GameObject CraftingScene;
    public GameObject Overlay;
    public CraftingArea CraftingArea;

    public AvatarConfig config;
    public UISprite RecipeBookIcon;
    public TweenPosition craftingBookTween;
    public CraftingBookScrollviewController craftingBookScrollViewController;
    public CraftingBookPanelController craftingBookPanelController;
    public UIScrollView CraftingBooksScrollView;
    public UIScrollView CraftingParypusPagesScrollView;
    public RecipePageMasterController recipePageMasterController;
    public CraftingIngredentController SelectedItemTitle;

    public GameObject leftArrow;
    public GameObject rightArrow;
    public VisualAvatar craftingVisualAvatar;
    private List<UICenterOnChild> focuspoints;

    public JournalMoveScroll scrollLeftButton;
    public JournalMoveScroll scrollRightButton;

    /// <summary>
    /// Looked up from the HUD on every access rather than cached.
    /// </summary>
    GameObject aethermeter
    {
        get
        {
            var parent = UIGamePanelManager.Instance.TheHUD.UIAetherMeter;
            return parent.gameObject;
        }
    }

    #endregion

    #region ***** Managed data *****

    /// <summary>
    /// Initialised from UIChatBox.instance when this component is constructed; Show and Hide toggle
    /// its display and skip it when it is null.
    /// </summary>
    public UIChatBox chatBox = UIChatBox.instance;

    /// <summary>
    /// Maps a book key, either a major type name or a minor type string, to the recipe items shown
    /// in that book.
    /// </summary>
    Dictionary<string, List<Item.UserItem>> Recipes = new Dictionary<string, List<Item.UserItem>>();

    public CraftingCard Selected;

    /// <summary>
    /// Static, so the value is shared by every panel instance and kept between openings.
    /// </summary>
    static bool _oneBook;

    /// <summary>
    /// Compared with &lt; in AddRecipesToDictionary, so a major type with 12 or more recipes is
    /// split into per-minor-type books.
    /// </summary>
    const int bookLimit = 12;

	private int _numberOfRecipes;

    public bool isReady
    {
        get { return CraftingArea.isReady; }
    }

    public static bool OneBook
    {
        get
        {
            return _oneBook;
        }
        set
        {
            _oneBook = value;
        }
    }

    /// <summary>
    /// Setting it recomputes OneBook: a total of 12 recipes gives one book, while 13 gives several.
    /// </summary>
    int numberOfRecipes
    {
        get
        {
            return _numberOfRecipes;
        }
        set
        {
            _numberOfRecipes = value;
            if ( numberOfRecipes <= bookSplitPoint )
            {
                OneBook = true;
            }
            else
            {
                OneBook = false;
            }
        }
    }

    /// <summary>
    /// Sums the recipe counts of the four major types, and fills Recipes as a side effect through
    /// RecipeBuilder.
    /// </summary>
    int BuildOutRecipes()
    {
        int numRecipes = 0;
        
        numRecipes = numRecipes + RecipeBuilder ( PageTypeUtil.MajorTypes.Functionals );
        numRecipes = numRecipes + RecipeBuilder ( PageTypeUtil.MajorTypes.Weapons );
        numRecipes = numRecipes + RecipeBuilder ( PageTypeUtil.MajorTypes.Clothes );
        numRecipes = numRecipes + RecipeBuilder ( PageTypeUtil.MajorTypes.DyePack );
        
        return numRecipes;
    }

    /// <summary>
    /// Fetches every user item again and keeps those in the Recipe category. It then keeps those
    /// whose subcategory is one of this major type's minor types, adds them to Recipes and returns
    /// how many matched.
    /// </summary>
    int RecipeBuilder( PageTypeUtil.MajorTypes majorType )
    {
        List<UserItem> typeBundle = ItemManager.Instance.UserItemsToList();
        typeBundle = ItemManager.FilterUserItemsByCategory ( typeBundle, ItemCategory.Recipe );
        List<UserItem> subcategoryOfItems = new List<UserItem>();

        List<string> minorTypes = PageTypeUtil.MinorTypesWithinMajorType ( majorType );

        subcategoryOfItems = ItemManager.FilterUserItemsBySubcategory ( typeBundle, minorTypes );

        AddRecipesToDictionary( subcategoryOfItems, majorType );
        
        return subcategoryOfItems.Count;
    }


    /// <summary>
    /// Example: 5 weapon recipes go in under the key "Weapons", while 14 are split by minor type;
    /// minor types with no recipes get no entry.
    /// </summary>
    void AddRecipesToDictionary( List<UserItem> subcategoryOfItems, PageTypeUtil.MajorTypes key )
    {
        if ( subcategoryOfItems.Count < bookLimit )
        {
            Recipes.Add( key.ToString(), subcategoryOfItems );
        }
        else
        {
            List<string> minorTypes = PageTypeUtil.MinorTypesWithinMajorType ( key );

            foreach ( string minor in minorTypes )
            {
                List<UserItem> minorTypeItems = ItemManager.FilterUserItemsBySubcategory( subcategoryOfItems, minor );

                if ( minorTypeItems.Count > 0 )
                {
                    Recipes.Add( minor, minorTypeItems );
                }

            }
        }
    }

    #endregion

    #region ***** UI Callbacks *****


    /// <summary>
    /// Single-book players skip the books shelf and go straight to the recipe pages.
    /// </summary>
    public void ShowCraftingBooks()
    {
        if ( OneBook )
        {
            SetView( UICraftingPanel.CraftingView.Recipe );
        }
        else
        {
            SetView( UICraftingPanel.CraftingView.Books );
        }
    }

    /// <summary>
    /// Stores the card and shows its title, starts crafting at the given level, then switches to
    /// the crafting view.
    /// </summary>
    public void SelectRecipe( CraftingCard recipe, int craftingLevel )
    {
        Selected = recipe;
        ShowSelectedRecipeTitle( recipe.item );

        CraftingArea.StartCrafting( recipe, craftingLevel );
        SetView( UICraftingPanel.CraftingView.Crafting );
    }

    public void ShowSelectedRecipeTitle( UserItem item )
    {
        SelectedItemTitle.gameObject.SetActive( true );
        SelectedItemTitle.Item.SetItem( item );
        SelectedItemTitle.SetItemAvailability( true );

        SelectedItemTitle.itemTitle.text = item.defn.name;
    }

    /// <summary>
    /// Points both scroll buttons at either the books scroll view or the recipe-page scroll view. A
    /// click moves 120 units on the books shelf and 320 on the recipe pages, with negative values
    /// for the left button.
    /// </summary>
    private void SetScrollview( bool books )
    {
        if ( books )
        {
            scrollRightButton.scrollview = scrollLeftButton.scrollview = CraftingBooksScrollView;
            scrollLeftButton.relativeMovement = -120;
            scrollRightButton.relativeMovement = 120;
            scrollLeftButton.centerOnChild = scrollRightButton.centerOnChild = centerOnChildBooks;
        }
        else
        {
            scrollRightButton.scrollview = scrollLeftButton.scrollview = CraftingParypusPagesScrollView;
            scrollLeftButton.relativeMovement = -320;
            scrollRightButton.relativeMovement = 320;
            craftingBookScrollViewController.gameObject.SetActive ( true );
            CraftingParypusPagesScrollView.gameObject.SetActive( true );
            scrollLeftButton.centerOnChild = scrollRightButton.centerOnChild = centerOnChildRecipes;
        }
    }

    public void CraftingStateChange(String state)
    {
        onCraftingChange(state);
    }

    public void SetView( UICraftingPanel.CraftingView c )
    {
        craftingView = c;
        scrollLeftButton.craftingBookWorkAround = scrollRightButton.craftingBookWorkAround = true;
        var theHud = UIGamePanelManager.Instance.TheHUD;
        // Every view switch first clears the inventory bar override and the crafting area's hidden
        // items, then runs the view-specific setup.
        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride( false );

        CraftingArea.ResetHiddenItems();
        switch ( c )
        {
            case UICraftingPanel.CraftingView.Books:
                BooksView();
                CraftingStateChange("books");
                break;

            case UICraftingPanel.CraftingView.Recipe:
                RecipesView();
                CraftingStateChange("recipes");
                break;
            case UICraftingPanel.CraftingView.Crafting:
                ToCraftingView();
                CraftingStateChange("crafting");
                break;
        }
    }

    /// <summary>
    /// With several books, resets every book and clears the recipe pages so the shelf starts with
    /// none open, and marks the scroll buttons as focusing books.
    /// </summary>
    void BooksView()
    {
        SetScrollview ( true );
        SelectedItemTitle.gameObject.SetActive( false );
        FadeOutBGFillForBooks( false );
        craftingBookScrollViewController.gameObject.SetActive( true );
        CraftingParypusPagesScrollView.gameObject.SetActive( true );

        NGUITools.SetDirty ( craftingBookScrollViewController );

        if ( !OneBook )
        {
            craftingBookScrollViewController.ResetAllBooks();
            recipePageMasterController.ClearItems();
            scrollRightButton.focusingCraftingBooks = scrollLeftButton.focusingCraftingBooks = true;
        }

        ResetCraftingView();
    }

    /// <summary>
    /// Recipe pages use the 320-unit scroll step and play the books background tween forward.
    /// </summary>
    void RecipesView()
    {
        SetScrollview ( false );
        scrollRightButton.focusingCraftingBooks = scrollLeftButton.focusingCraftingBooks = false;
        FadeOutBGFillForBooks( true );
        ResetCraftingView();
    }

    /// <summary>
    /// Shows the aether HUD element and hides both scroll views and the arrows. It also readies the
    /// crafting area with its collider and "Reset" animation.
    /// </summary>
    void ToCraftingView()
    {
        var theHud = UIGamePanelManager.Instance.TheHUD;
        theHud.ShowElement( HUDElement.Aether );
        
        craftingBookScrollViewController.gameObject.SetActive( false );
        CraftingParypusPagesScrollView.gameObject.SetActive( false );
        
        CraftingArea.EnableCollider( true );
        CraftingArea.PlayCraftingAnimation( "Reset" );
        // clean up item get panel if its still open
        if ( CraftingArea.ItemGetCraftingPanel )
        {
            // OnHide is cleared before the panel manager hides the item get panel, so no OnHide
            // handler is left on it when it closes.
            CraftingArea.ItemGetCraftingPanel.OnHide = null;
            UIGamePanelManager.Instance.Hide<UIItemGetPanel>();
        }
        
        if ( leftArrow )
        {
            leftArrow.SetActive( false );
        }
        if ( rightArrow )
        {
            rightArrow.SetActive( false );
        }
        
        FadeOutBGFillForBooks( false );
        SelectedItemTitle.gameObject.SetActive( true );
    }


    /// <summary>
    /// Returns the stand to idle: hides the aether element, restores the arrows and resets the
    /// crafting area. It then reassesses recipe level-ups and ingredient availability.
    /// </summary>
    void ResetCraftingView()
    {
        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride( false );
        CraftingAnim.SetTrigger( "Idle" );
        var theHud = UIGamePanelManager.Instance.TheHUD;
        theHud.HideElement( HUDElement.Aether );

        if ( leftArrow )
        {
            leftArrow.SetActive( true );
        }
        if ( rightArrow )
        {
            rightArrow.SetActive( true );
        }
        
        CraftingArea.Reset();
        SelectedItemTitle.gameObject.SetActive( false );
        recipePageMasterController.AssessRecipesForAnyLevelUps();
        recipePageMasterController.AssessIngredentsOfRecipesForAvailability();
    }

    public void FadeBG( bool state )
    {
        FadeOutBGFill( state );
    }


    #endregion

    #region ***** UIGamePanel Methods *****

    /// <summary>
    /// AssessPlayerRecipes must run before ShowCraftingBooks, because it sets the OneBook flag that
    /// ShowCraftingBooks reads to choose the view.
    /// </summary>
    public override void Show()
    {
        base.Show();

        var theHud = UIGamePanelManager.Instance.TheHUD;

        // Lock player
        theHud.Mode = HUDMode.Crafting;
        ExplorableRoomLogic.instance.SetPlayerLock( true );
        craftingVisualAvatar.ChangePc( GameCore.Instance.PlayerAvatarConfig.ToString() );

        // Set the type of recipe book icon
        if ( OneBook )
        {
            RecipeBookIcon.spriteName = "UI_CRF_IconRecipePages";
        }
        else
        {
            RecipeBookIcon.spriteName = "UI_CRF_IconRecipeBooks";
        }

        FadeBG( true );
        AssessPlayerRecipes();

        SelectedItemTitle.gameObject.SetActive( false );

        if ( CurrentMode == CraftingMode.RecipesOnly )
        {
            CraftingScene.SetActive( false );
        }
        ShowCraftingBooks();

        // Disable our camera
        if ( ExplorableRoomLogic.instance )
        {
            // The crafting camera takes over while the panel is open; Hide turns this camera back
            // on.
            ExplorableRoomLogic.instance.playerCamera.cam.enabled = false;
        }

        if ( chatBox != null )
        {
            chatBox.ToggleChatBoxDisplay();
        }
    }

    /// <summary>
    /// Reverses Show: the camera comes back on, the HUD returns to Explorable and the player is
    /// unlocked. CraftingArea.Refund then runs before the leftover pieces are cleaned up and the
    /// panel closes.
    /// </summary>
    public override void Hide()
    {
        // Re-enable our camera
        if ( ExplorableRoomLogic.instance )
        {
            ExplorableRoomLogic.instance.playerCamera.cam.enabled = true;
        }

        var theHud = UIGamePanelManager.Instance.TheHUD;

        // Unlock player
        theHud.Mode = HUDMode.Explorable;
        ExplorableRoomLogic.instance.SetPlayerLock( false );

        CraftingArea.Refund();

        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride( false );
        
        // Hammer was left behind at crafting spot when player opened crafting stand
        // then closed it before completing a recipe
        // so we destroy it if it still exists
        var hammerObj = GameObject.Find("ITM_CraftingHammer(Clone)");
        if( hammerObj != null )
            GameObject.Destroy(hammerObj);

        // clean up item get panel if its still open
        if ( CraftingArea.ItemGetCraftingPanel )
        {
            CraftingArea.ItemGetCraftingPanel.Hide();
        }

        CraftingStateChange("off");

		this.CraftingArea.StopAllCraftingMusic();

        if ( chatBox != null )
        {
            chatBox.ToggleChatBoxDisplay();
        }

        base.Hide();
    }
    #endregion

    #region ***** Private Methods *****

    /// <summary>
    /// Turns the player camera on, crossfades to it from the crafting camera over 0.3 seconds, and
    /// fades this panel out at the same time.
    /// </summary>
    public void Fade()
    {
        ExplorableRoomLogic.instance.playerCamera.cam.enabled = true;

        StartCoroutine( ScreenWipe.use.CrossFadePro( CraftingCamera.GetComponent<Camera>(), ExplorableRoomLogic.instance.playerCamera.cam, 0.3f ) );

        StartCoroutine( ReduceAlphaOnPanel() );
    }

    /// <summary>
    /// Lowers alpha by 0.05 each frame, so a fully opaque panel reaches zero after about 20 frames,
    /// whatever the frame time.
    /// </summary>
    IEnumerator ReduceAlphaOnPanel()
    {
        UIPanel panel = this.GetComponent<UIPanel>();

        while ( panel.alpha > 0f )
        {
            panel.alpha = panel.alpha - 0.05f;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Repositions the book table, rebuilds Recipes and the recipe count, then builds either one
    /// default book or one book per non-empty Recipes entry. The controller is initialised last.
    /// </summary>
    void AssessPlayerRecipes()
    {

        craftingBookScrollViewController.table.Reposition();


        numberOfRecipes = BuildOutRecipes();


        if ( OneBook )
        {
            craftingBookScrollViewController.BuildCraftingBook();
        }
        else
        {
            foreach ( KeyValuePair<string, List<Item.UserItem>> entry in Recipes )
            {
                if ( entry.Value.Count > 0 )
                {
                    craftingBookScrollViewController.BuildCraftingBook( entry.Value );
                }
            }
        }
        craftingBookScrollViewController.Init();
    }

    #endregion

    #region Sorting

    /// <summary>
    /// Orders recipe items by the numeric value of their subcategory's enum entry, so Functional
    /// (1) sorts before weapons (10 to 18), clothing (21 to 24) and DyePack (30).
    /// </summary>
    class SortMethod : IComparer<UserItem>
    {
        enum typeValues { Functional = 1, Useable = 2, MeleeSmall = 10, Dueling = 11, Hammer = 12, MeleeLarge = 13, Rifle = 14, RangedLarge = 15, RangedSmall = 16, Pistol = 17, Gauntlet = 18, Body = 21, Hat = 22, Head = 23, Mask = 24, DyePack = 30 }





        public int Compare( UserItem a, UserItem b )
        {
            // Parsing ignores case and throws if a subcategory matches no enum name.
            typeValues x = (typeValues) Enum.Parse( typeof(typeValues), a.defn.subCategory, true );
            typeValues y = (typeValues) Enum.Parse( typeof(typeValues), b.defn.subCategory, true );
            if ( x == y )
            {
                return 0;
            }
            else if ( x < y )
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
    }

    #endregion



}
