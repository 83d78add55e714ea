using System.Collections.Generic;
using UnityEngine;
using Item;

/// <summary>
/// This is the main controller for all books in the scroll view.
/// It is responsible for all models, text, and story behind the crafting book.
/// Calling individual methods from each book is done here from the <see cref="CraftingBookScrollviewController"/>
/// </summary>
public class CraftingBookPanelController : MonoBehaviour
{
    public TweenScale tweenScale = null;

    public UICenterOnChild uiCenterOnChild = null;

    public TextMesh BookTitle = null;

    public UISprite BookIcon = null;

	/// <summary>
	/// The book type tells what crafting book the player saved too.
	/// </summary>
	public string BookType;

	/// <summary>
	/// This variable is used to control spin, grow, ink flurry, and icon spin.
	/// It's given an animation in unity that is controlled by anim.Play("Book_Open_Blast_v02").
	/// </summary>
	public Animation anim = null;

	/// <summary>
	/// The panel itself. We call scale in order to show the book, and Fade in order to hide it.
	/// </summary>
	public GameObject UICraftingPanelGameObject = null;

    public UICraftingPanel uiCraftingPanel = null;

    public bool recipeBookSelected = false;

    public bool bookOpen;

    /// <summary>
    /// List object that stores the attached recipes
    /// </summary>
    List<UserItem> attachedRecipes = new List<UserItem>();

    public bool labelBooks = false;

    #region Variables And Getters/Setters
    public RecipePageMasterController recipePageMasterController;

    CraftingBookScrollviewController craftingBookScrollviewController;
    Vector3 lastPosition;
    bool trackMouse = false;
    bool SeenState;
    float mouseDistance = 0f;

    private const string BOOK_OPEN_ANIMATION = "Book_Open_Blast_v02";

    /// <summary>
    /// Looks the collider up with GetComponent on every access; no reference is cached.
    /// </summary>
    public BoxCollider boxCollider
    {
        get
        {
            return GetComponent<BoxCollider>();
        }
    }
    #endregion

    /// <summary>
    /// Use this function to set a list of user items to a particular crafting book.
    /// In it we check if the current book has been seen and controls the "wiggle book" function.
    /// </summary>
    public void SetCraftingBook(List<UserItem> items, GameObject CraftingPanel, CraftingBookScrollviewController _craftingBookScrollviewController)
    {
        // The list is kept by reference, so later changes the caller makes to it show up when the
        // book opens.
        attachedRecipes = items;
        craftingBookScrollviewController = _craftingBookScrollviewController;
        UICraftingPanelGameObject = CraftingPanel;
        uiCraftingPanel = UICraftingPanelGameObject.GetComponent<UICraftingPanel>();
        BookType = PageTypeUtil.OfType(items);
        // Only books that PageTypeUtil reports as unseen start wiggling.
        if (!PageTypeUtil.ReturnSeenState(items))
        {
            WiggleBook();
        }

        PageTypeUtil.SetBookSpriteAndName(BookType, BookTitle, BookIcon);
    }

    /// <summary>
    /// Used to control the trigger on the boxcollider that controls its usability.
    /// We disable them as we scale a book up and enable when we close it.
    /// </summary>
    /// <param name="state"></param>
	public void EnableBoxCollider(bool state)
    {
        boxCollider.enabled = state;
    }

    /// <summary>
    /// Very easy way for getting attention that a book is new.
    /// Be sure to set seen state to false if you want it to always wiggle.
    /// </summary>
    void WiggleBook()
    {
        // The idle clip is forced to normal forward speed before it plays.
        anim.GetComponent<Animation>()["Book_Idle0"].speed = 1f;
        anim.Play("Book_Idle0");
    }

    /// <summary>
    /// Event that is triggered when a touch event begins. Sets the book to selected.
    /// </summary>
    private void OnMouseDown()
    {
        // Marks the press as starting on a book for the scroll view controller; opening itself
        // happens through OnClick.
        craftingBookScrollviewController.bookHasClickEvent = true;
        recipeBookSelected = true;
        AudioService.Instance.UI.PlayUIAudio("QuestPanelClick");
    }

    /// <summary>
    /// Event that is triggered on a touch event that was finished on a target object.
    /// Meaning that if you touch down on a object(A) and then touch up on the object(B), this wont be called.
    /// Instead you can set it to object(A) and it will be called only if you touched down and touched up on that object.
    /// In any case, this calls RecipeBookClicked.
    /// </summary>
    private void OnClick()
    {
        RecipeBookClicked();
    }

    /// <summary>
    /// Logic to scale the book up and change it to the correct snap position.
    /// Also sets seen to true and starts the coroutine that shows the book.
    /// </summary>
    public void RecipeBookClicked()
    {
        // bookOpen blocks a second click from replaying the open animation and starting another
        // ShowBook.
        if (!bookOpen)
        {
            // The book will not open while either scroll tween is running; a missing tween counts
            // as not running.
            if ((craftingBookScrollviewController.craftingBookTweenLeft && craftingBookScrollviewController.craftingBookTweenLeft.enabled)
                   ||
                    (craftingBookScrollviewController.craftingBookTweenRight && craftingBookScrollviewController.craftingBookTweenRight.enabled)
                   ) { return; }

            tweenScale.PlayForward();
            // SeenState and bookOpen are set together, but ResetBook clears only bookOpen.
            SeenState =bookOpen=true;
            craftingBookScrollviewController.DisableBoxCollidersOnBooks();
            // Speed must go back to 1 because ResetBook leaves this clip at -1; otherwise the open
            // would play backwards.
            anim.GetComponent<Animation>()["Book_Open_Blast_v02"].speed = 1f;
            anim.GetComponent<Animation>().Play("Book_Open_Blast_v02");
            craftingBookScrollviewController.DisableBoxCollidersOnBooks();
			craftingBookScrollviewController.JourneyBooks(this);
            StartCoroutine(ShowBook(attachedRecipes));

            AudioService.Instance.UI.PlayUIAudio("CraftingBookOpen", 0.05f);
        }
    }

    /// <summary>
    /// Plays the scale tween forward, or in reverse when state is false.
    /// </summary>
    public void EnableScaleUp(bool state = true)
    {
        if (state)
            tweenScale.PlayForward();
        else
            tweenScale.PlayReverse();
    }

    /// <summary>
    /// Shows the actual pages of our book.
    /// Contains multiple WaitForSeconds for timing syncronization with our model.
    /// </summary>
    System.Collections.IEnumerator ShowBook(List<UserItem> items)
    { 
        craftingBookScrollviewController.DisableBoxCollidersOnBooks();
		// 0.6 s lets the opening animation get under way before the recipe pages appear.
		var beforeShowWait = new WaitForSeconds(0.6f);
        yield return beforeShowWait;
		
        uiCraftingPanel.recipePageMasterController.ShowRecipes(items);
        uiCraftingPanel.SetView(UICraftingPanel.CraftingView.Recipe);
		
		// Waits the full clip length on top of the 0.6 s already passed, so the model is hidden
		// only after the clip has finished.
		var bookOpenWait = new WaitForSeconds(anim["Book_Open_Blast_v02"].length);
        yield return bookOpenWait;
		{
			// If ResetBook ran during the wait, bookOpen is false and the model is left visible.
			if (bookOpen)
			{
				anim.gameObject.SetActive(false);
				var delay = new WaitForSeconds(0.2f);
				yield return delay;
			}
		}
    }

    /// <summary>
    /// Calls when exiting the crafting panel / after leaving a recipe page.
    /// In this we make sure bool bookOpen goes to false.
    /// enable scroll composite objects if they were disabled.
    /// We then call a scale up method to make the book smaller.
    /// </summary>
    public void ResetBook()
    {
        // ShowBook deactivates this object, so it must be active again before any clip can play on
        // it.
        anim.gameObject.SetActive(true);
        if (bookOpen)
        {
            // Playing at speed -1 from 0.4 s runs the opening backwards as a close.
            anim["Book_Open_Blast_v02"].speed = -1;
            anim["Book_Open_Blast_v02"].time = 0.4f;
            anim.Play("Book_Open_Blast_v02");
            bookOpen = false;
        }
        else
        {
            // A closed book whose recipes are still unseen goes back to wiggling.
            if (!PageTypeUtil.ReturnSeenState(attachedRecipes))
            {
                WiggleBook();
            }
        }
    }
}
