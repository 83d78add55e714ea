/*
 * Handles presses on a journal scroll arrow. By default a press nudges the scroll view by a fixed
 * relative distance over several frames. When craftingBookWorkAround is set, it instead centers
 * the next or previous crafting book or recipe page relative to the currently centered child. On
 * that path holdingSendsHome picks the direction: true goes to the previous item, false to the
 * next. If the centered child or its parent controller cannot be found, it falls back to the
 * nudge.
 */
using System;
using System.Collections;
using UnityEngine;

public class JournalMoveScroll : MonoBehaviour
{
	public bool holdingSendsHome = true;

	public TweenAlpha tweenAlpha;

	public float relativeMovement = 30f;

	private bool leftHome;

	private bool rightHome;

	public UIScrollView scrollview;

	public UICenterOnChild centerOnChild;

	public bool craftingBookWorkAround;

	public JournalMoveScroll moveScroll;

	private bool _focusingCraftingBooks;

	private bool onHover;

	/// <summary>
	/// Reading the getter also recenters on the current centered child. It dereferences
	/// centeredObject, so FocusOnTarget checks that for null before reading it.
	/// </summary>
	public bool focusingCraftingBooks
	{
		get
		{
			this.centerOnChild.CenterOn(this.centerOnChild.centeredObject.transform);
			return this._focusingCraftingBooks;
		}
		set
		{
			this._focusingCraftingBooks = value;
		}
	}

	/// <summary>
	/// Finds the centered book's index in the parent controller's array and moves one step, staying
	/// put at either end. Example: with 3 books and index 2 centered, positive keeps index 2. If
	/// the centered object is not in a nonempty array, IndexOf gives -1 and positive moves to index
	/// 0.
	/// </summary>
	private void FocusOnCraftingBook(bool postive)
	{
		CraftingBookScrollviewController bookScroller = this.centerOnChild.centeredObject.GetComponentInParent<CraftingBookScrollviewController>();
		if (bookScroller != null)
		{
			if (postive)
			{
				int bookIndex = Array.IndexOf<CraftingBookPanelController>(bookScroller.craftingBookPanelControllers, this.centerOnChild.centeredObject.GetComponent<CraftingBookPanelController>());
				if (bookIndex < bookScroller.craftingBookPanelControllers.Length - 1)
				{
					bookIndex++;
				}
				this.centerOnChild.CenterOn(bookScroller.craftingBookPanelControllers[bookIndex].transform);
			}
			else
			{
				int bookIndex = Array.IndexOf<CraftingBookPanelController>(bookScroller.craftingBookPanelControllers, this.centerOnChild.centeredObject.GetComponent<CraftingBookPanelController>());
				if (bookIndex > 0)
				{
					bookIndex--;
				}
				this.centerOnChild.CenterOn(bookScroller.craftingBookPanelControllers[bookIndex].transform);
			}
		}
		else
		{
			base.StartCoroutine(this.LerpMove());
		}
	}

	/// <summary>
	/// Steps through the parent page master's items list in the same way as the crafting books.
	/// </summary>
	private void FocusOnRecipes(bool postive)
	{
		RecipePageMasterController pageMaster = this.centerOnChild.centeredObject.GetComponentInParent<RecipePageMasterController>();
		if (pageMaster != null)
		{
			if (postive)
			{
				int pageIndex = pageMaster.items.IndexOf(this.centerOnChild.centeredObject);
				Debug.Log("Current index = " + pageIndex);
				if (pageIndex < pageMaster.items.Count - 1)
				{
					pageIndex++;
				}
				this.centerOnChild.CenterOn(pageMaster.items[pageIndex].transform);
			}
			else
			{
				int pageIndex = pageMaster.items.IndexOf(this.centerOnChild.centeredObject);
				Debug.Log("Current index = " + pageIndex);
				if (pageIndex > 0)
				{
					pageIndex--;
				}
				Debug.Log("center index = " + pageIndex);
				this.centerOnChild.CenterOn(pageMaster.items[pageIndex].transform);
			}
		}
		else
		{
			base.StartCoroutine(this.LerpMove());
		}
	}

	public void FocusOnTarget(bool postive)
	{
		if (this.centerOnChild.centeredObject == null)
		{
			Debug.Log("Centered object = null");
			base.StartCoroutine(this.LerpMove());
			return;
		}
		if (this.focusingCraftingBooks)
		{
			this.FocusOnCraftingBook(postive);
		}
		else
		{
			this.FocusOnRecipes(postive);
		}
	}

	private void OnHover(bool isOver)
	{
		this.onHover = isOver;
	}

	/// <summary>
	/// Each frame moves the view by Lerp(0, -relativeMovement, i) while i climbs by 0.1 up to 1,
	/// then recenters on the nearest child. With relativeMovement 30 the per-frame moves are 0, -3,
	/// -6 and so on.
	/// </summary>
	public IEnumerator LerpMove()
	{
		float i = 0f;
		while (i <= 1f)
		{
			float x = Mathf.Lerp(0f, -this.relativeMovement, i);
			i += 0.1f;
			this.scrollview.MoveRelative(new Vector3(x, 0f));
			yield return new WaitForEndOfFrame();
		}
		this.centerOnChild.Recenter();
		yield break;
	}

	private void MoveScrollBarLeft()
	{
		if (this.craftingBookWorkAround)
		{
			this.FocusOnTarget(false);
		}
		else
		{
			base.StartCoroutine(this.LerpMove());
		}
	}

	private void MoveScrollBarRight()
	{
		if (this.craftingBookWorkAround)
		{
			this.FocusOnTarget(true);
		}
		else
		{
			base.StartCoroutine(this.LerpMove());
		}
	}

	/// <summary>
	/// Acts only when the press goes down, not on release.
	/// </summary>
	private void OnPress(bool isDown)
	{
		if (this.holdingSendsHome)
		{
			if (isDown)
			{
				this.MoveScrollBarLeft();
			}
		}
		else if (isDown)
		{
			this.MoveScrollBarRight();
		}
	}
}
