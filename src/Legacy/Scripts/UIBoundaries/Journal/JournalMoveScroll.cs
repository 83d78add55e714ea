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

	private void FocusOnCraftingBook(bool postive)
	{
		CraftingBookScrollviewController component = this.centerOnChild.centeredObject.GetComponentInParent<CraftingBookScrollviewController>();
		if (component != null)
		{
			if (postive)
			{
				int num = Array.IndexOf<CraftingBookPanelController>(component.craftingBookPanelControllers, this.centerOnChild.centeredObject.GetComponent<CraftingBookPanelController>());
				if (num < component.craftingBookPanelControllers.Length - 1)
				{
					num++;
				}
				this.centerOnChild.CenterOn(component.craftingBookPanelControllers[num].transform);
			}
			else
			{
				int num2 = Array.IndexOf<CraftingBookPanelController>(component.craftingBookPanelControllers, this.centerOnChild.centeredObject.GetComponent<CraftingBookPanelController>());
				if (num2 > 0)
				{
					num2--;
				}
				this.centerOnChild.CenterOn(component.craftingBookPanelControllers[num2].transform);
			}
		}
		else
		{
			base.StartCoroutine(this.LerpMove());
		}
	}

	private void FocusOnRecipes(bool postive)
	{
		RecipePageMasterController component = this.centerOnChild.centeredObject.GetComponentInParent<RecipePageMasterController>();
		if (component != null)
		{
			if (postive)
			{
				int num = component.items.IndexOf(this.centerOnChild.centeredObject);
				Debug.Log("Current index = " + num);
				if (num < component.items.Count - 1)
				{
					num++;
				}
				this.centerOnChild.CenterOn(component.items[num].transform);
			}
			else
			{
				int num2 = component.items.IndexOf(this.centerOnChild.centeredObject);
				Debug.Log("Current index = " + num2);
				if (num2 > 0)
				{
					num2--;
				}
				Debug.Log("center index = " + num2);
				this.centerOnChild.CenterOn(component.items[num2].transform);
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
