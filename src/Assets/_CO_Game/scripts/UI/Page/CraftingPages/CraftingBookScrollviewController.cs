/*
 * Hosts the crafting books in a table inside a scroll view. Books are built from a prefab and
 * added to the table. Init then gathers every book under this object, so it must run after
 * building for those books to take part in the reset, collider and slide calls. When a book opens,
 * JourneyBooks slides its neighbours aside and keeps their tweens so UnjourneyBooks can slide them
 * back.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftingBookScrollviewController : MonoBehaviour {

	public GameObject CraftingPanel;
	public CraftingBookPanelController CraftingBookPrefab;
	public UITable table;
	public UIScrollView uiScrollView;
	
	public CraftingBookPanelController[] craftingBookPanelControllers;

	private void Start(){
		table = GetComponentInChildren<UITable>();
		uiScrollView = GetComponentInChildren<UIScrollView>();
	}

	public bool bookHasClickEvent = false;
	
	public TweenPosition craftingBookTweenLeft;
	public TweenPosition craftingBookTweenRight;

	string[] books = new string[]{"Dye", "Clothes", "Items", "Weapons"};

	private void OnDisable(){
		for(int i = 0; i < craftingBookPanelControllers.Length; i++){
			craftingBookPanelControllers[i].anim.gameObject.SetActive(false);
		}
	}

	bool mousedown = true;

	public void Init(){

		craftingBookPanelControllers = GetComponentsInChildren<CraftingBookPanelController>();
		// A lone book opens automatically after 0.2 seconds; Invoke finds ForceOpenBook by its
		// name, so renaming that method breaks this.
		if(craftingBookPanelControllers.Length == 1){
			Invoke("ForceOpenBook", 0.2f);
		}
	}

	private void ForceOpenBook(){
		craftingBookPanelControllers[0].RecipeBookClicked();
	}

	public void BuildCraftingBook(List<Item.UserItem> recipes){

		CraftingBookPanelController book = Instantiate(CraftingBookPrefab);
		table.transform.AddChild(book.transform, true);
		book.SetCraftingBook(recipes, CraftingPanel, this);

		// Reposition lays the new book out alongside the others in the table.
		table.Reposition();
	}

	public void BuildCraftingBook(){

		CraftingBookPanelController book = Instantiate(CraftingBookPrefab);
		table.transform.AddChild(book.transform, true);
		// Uses every player item in the recipe category.
		var weaponRecipes = Item.ItemManager.FilterUserItemsByCategory(Item.ItemManager.Instance.UserItemsToList(), Item.ItemCategory.Recipe);
		book.SetCraftingBook(weaponRecipes, CraftingPanel, this);

		table.Reposition();
	}

	/// <summary>
	/// Restores every book and re-enables its collider before sliding the last moved neighbours
	/// back.
	/// </summary>
	public void ResetAllBooks(){
		for(int i = 0; i < craftingBookPanelControllers.Length; i++){
			craftingBookPanelControllers[i].ResetBook();
			craftingBookPanelControllers[i].EnableBoxCollider(true);
			craftingBookPanelControllers[i].EnableScaleUp(false);
		}
		UnjourneyBooks();
	}

	public void UnjourneyBooks(){
		if(craftingBookTweenLeft){
			craftingBookTweenLeft.PlayReverse();
		}
		if(craftingBookTweenRight){
			craftingBookTweenRight.PlayReverse();
		}
	}

	/// <summary>
	/// With four books and the third one passed in, the second slides 400 left and the fourth 400
	/// right, while the first is untouched. If a neighbour's tween is already playing the method
	/// returns, and a busy left tween also skips the right side.
	/// </summary>
	public void JourneyBooks(CraftingBookPanelController c){
		
		for(int i = 0; i < craftingBookPanelControllers.Length; i++){
			if(c == craftingBookPanelControllers[i]){
				
				if(i >= 1){
					craftingBookTweenLeft = craftingBookPanelControllers[i-1].gameObject.GetComponent<TweenPosition>();
					if(!craftingBookTweenLeft.enabled) {
						craftingBookTweenLeft.from = craftingBookPanelControllers[i-1].transform.localPosition;
						Vector3 targetPos = craftingBookPanelControllers[i-1].transform.localPosition;
						targetPos.x -= 400f;
						craftingBookTweenLeft.to = targetPos;
						craftingBookTweenLeft.PlayForward();
					}else
						return;
				}

				if(i+1 < craftingBookPanelControllers.Length){
					craftingBookTweenRight = craftingBookPanelControllers[i+1].gameObject.GetComponent<TweenPosition>();
					if(!craftingBookTweenRight.enabled) {
						craftingBookTweenRight.from = craftingBookPanelControllers[i+1].transform.localPosition;
						Vector3 targetPos = craftingBookPanelControllers[i+1].transform.localPosition;
						targetPos.x += 400f;
						craftingBookTweenRight.to = targetPos;
						craftingBookTweenRight.PlayForward();
					}else
					return;
				}
				break;
			}
		}
	}

	public void DisableBoxCollidersOnBooks(){
		for(int i = 0; i < craftingBookPanelControllers.Length; i++){
			craftingBookPanelControllers[i].EnableBoxCollider(false);
		}
	}
}
