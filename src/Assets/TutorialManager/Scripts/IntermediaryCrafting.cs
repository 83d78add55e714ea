/*
 * Guides the player through crafting a spline using delayed pointer targets. When a recipe page
 * for ITM_Spline is created, it stores the page's craftable button, centres the page and points at
 * the button after a delay. ViewChange then moves the pointer as crafting views change, for as
 * long as UITutorial.teachingCrafting stays set. Pending pointers are run by name with Invoke and
 * dropped with CancelInvoke. A null recipePageTarget marks the spline as crafted, so the next
 * recipes view points at the exit. ItemRequired instead points a drag from the inventory to the
 * local player.
 */
using UnityEngine;
using BeldaRel;
using BeldaRel.Effects;

public class IntermediaryCrafting : MonoBehaviour
{

	private string RecipeToCraft = "ITM_Spline";
	public GameObject recipePageTarget;
	/// <summary>
	/// Fixed positions handed to the Vector3 overload of SetTarget for the hammer time and item
	/// receive views.
	/// </summary>
	public Vector3 hammerTimePosition = new Vector3(100, -135);
	public Vector3 itemRecievePosition = new Vector3(721, -100);

	public TweenPosition HammerTimeTween;

	public GameObject mCraftableButton;

	public void RecipePageCreated(RecipePageController r)
    {
		// Only the page whose item definition key equals RecipeToCraft is handled; every other
		// page is ignored.
		if (r.recipe.item.defn.key == RecipeToCraft)
		{
			TutorialLog.UpdateLog("Match");
			mCraftableButton = r.CraftableButton.gameObject;
			// Invoke runs the method by name after 5 seconds, so the string must match the method
			// name exactly.
			Invoke("SetToCraftableButton", 5);
			//find out what recipe page it is
			recipePageTarget = r.CraftableButton.gameObject;
			UICenterOnChild center = recipePageTarget.GetComponentInParent<UICenterOnChild>();
			// The page may not sit under a UICenterOnChild yet, so centring is retried once after
			// 0.3s; CenterOnSpline does nothing if it is still missing.
			if (center == null)
			{
				TutorialLog.UpdateLog("Couldn't find UICenterOnChild, retrying.");
				Invoke("CenterOnSpline", .3f);
				return;
			}
			center.CenterOn(r.transform);
		}
		
	}

	/// <summary>
	/// Point at the craftable button of the recipe page.
	/// </summary>
	void SetToCraftableButton()
    {
		UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(mCraftableButton, true, 0, Vector3.zero, "");
	}

	private void CenterOnSpline()
	{
		UICenterOnChild center = recipePageTarget.GetComponentInParent<UICenterOnChild>();
		if (center != null)
		{
			center.CenterOn(recipePageTarget.transform);
		}
	}

private void SetHammerTime()
{
		UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(hammerTimePosition, 0, true);
}

	private void SetPlayersRecipeTarget()
	{
		UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(recipePageTarget, true, 0);
	}

	/// <summary>
	/// We have finished with crafting page - exit
	/// This tutorial may be working differently to others - 
	/// button presses redirect the tutorial flow
	/// </summary>
	private void Exit()
    {
		TutorialLog.UpdateLog("recipe page target = null. Presumabilby the player has crafted a spline, now pointing at exit");
		GameObject g = GameObject.Find("ExitButton");
		UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(g, true, 0);
    }

	public void ViewChange(string s)
	{
		// Once teachingCrafting is cleared (see the "off" view), every later view change is
		// ignored.
		if (!UIGamePanelManager.Instance.TheHUD.UITutorial.teachingCrafting) { return; }

		TutorialLog.UpdateLog("View Change -    " + s);

		if (s == "hammertime")
		{
			// The no-argument CancelInvoke drops every pending call on this component, so only the
			// hammer time pointer fires.
			CancelInvoke();
			Invoke("SetHammerTime", 5.5f);
		} else if(s == "itemrecieve")
        {
			UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget(false);
			CancelInvoke();
			Invoke("ShowItemRecieveClick", 5.25f);
			Item.UserItem item = Item.ItemManager.Instance.GetUserItem("ITM_Spline");
			// A spline count above zero means crafting succeeded; clearing recipePageTarget makes
			// the next "recipes" view schedule Exit instead of the recipe pointer.
			if (item != null && item.Count > 0)
			{
				recipePageTarget = null;
			}
        } else if (s == "books")
		{
		} 
		else if (s == "recipes")
        {
			UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget(false);
			// Only the item receive pointer is cancelled here; the full cancel happens only while
			// a craftable page is still targeted.
			CancelInvoke("ShowItemRecieveClick");
			if (recipePageTarget != null)
			{
				CancelInvoke();
				//we've got a craftable
				Invoke("SetPlayersRecipeTarget", 5);
			}
			else
			{
				Invoke("Exit", 2);
			}
		}
		else if(s == "off")
		{
			UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.GetComponent<UIPanel>().depth = 9;
			UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget(false);

			Item.UserItem item = Item.ItemManager.Instance.GetUserItem("ITM_Spline");
			// Crafting teaching ends only once the spline is in the inventory; otherwise it
			// continues on the next view change.
			if (item != null && item.Count > 0) 
			{
				TutorialLog.UpdateLog("User has crafted a spline - switching off crafting");
				UIGamePanelManager.Instance.TheHUD.UITutorial.teachingCrafting = false;
			}
			else
            {
				TutorialLog.UpdateLog("User has not crafted a spline. Teaching crafting remains");
			}

		} else if (s == "finishedIngredients")
        {
			UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget(false);
		}
       
	}
	private void PointToMQ11()
	{
		if (!ConditionManager.Instance.IsPropInState("PRP_LukasOuthousePower", "Broken"))
		{
			Debug.Log("Returning - prop is not in the broken state");
			return;
		}
		Debug.Log("Pointing to power");

		string prop = "PRP_LukasOuthousePower";

		string itemKey = "ITM_Spline";
		float delay = 25f;

		Prop propObj = ExplorableRoomLogic.instance.FindProp(prop);

		if (propObj != null && propObj.gameObject != null)
		{

			if (itemKey.Length > 0)
			{
				UIGamePanelManager.Instance.TheHUD.UITutorial.SetInventoryDragTarget(itemKey, propObj.gameObject, delay);
			}

			else
			{
				UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(propObj.gameObject, false, delay);
			}

		}
		else
		{
			//we haven't got prop areas or can't immediate find the prop. Force populate the prop areas.
			TapHelper.state = TapHelper.HelperStates.TapWorldObject;
		}

	}

	private void ShowItemRecieveClick()
	{ 
		UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(itemRecievePosition, 3f, true);
	}

	public void ItemRequired(Item.UserItem item, Vector3 dropzone = new Vector3())
	{
		
		// The new request replaces any pointer still waiting on a timer.
		CancelInvoke(); // not waiting for old requests
		//if the item is null, it is probably a weapon. Turn off for now
		if (item == null || item.ItemKey == null)
		{
			TutorialLog.UpdateErrorLog("Requested item is possibly a weapon. Bailing out of tutorial process");
			UIGamePanelManager.Instance.TheHUD.UITutorial.teachingCrafting = false;
			return;
		}

		string itemKey = item.ItemKey;
		float delay = 0f;

		// A delay of 0 shows the drag from the item to the local player straight away.
		UIGamePanelManager.Instance.TheHUD.UITutorial.SetInventoryDragTarget(itemKey, ExplorableRoomLogic.instance.localPlayer.gameObject, delay);

		Debug.Log("Current required item = " + item.defn.key);
	}

}
