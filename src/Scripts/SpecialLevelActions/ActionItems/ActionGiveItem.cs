using InteractionSystem.Actions;
using UnityEngine;
using CinemaDirector;

/// <summary>
/// Gives an item to the player by ID.
/// </summary>
[CutsceneItem("Items", "GiveItem", CutsceneItemGenre.GlobalItem)]
public class ActionGiveItem : InteractionSystem.Actions.Action
{
	/// <summary>
	/// The item ID to add.
	/// </summary>
	public string ItemID;
	public int Amount = 1;
	
	public bool ShowPlayer = true;

	private UIGamePanel currentPanel;		// Reference to the created panel to wait for.
	
	/// <summary>
	/// Don't go to the next step until no panel is being displayed.
	/// </summary>
	public override bool IsReady
	{
		get { return currentPanel == null; }
	}
	
	public override bool ReadyToEnqueue
	{
		get {
			// Don't allow the actions to continue being added in a sequence while we show the panel for this one.
			return currentPanel == null;
		}
	}
	
	protected override void DoActionImpl(InteractionContext context)
	{
		Item.UserItem tmpItem = Item.ItemManager.Instance.GetUserItem(ItemID);
		// A missing user item counts as 0. That same null is what marks the item as the first of
		// its type below.
		int prevCount = (tmpItem != null) ? tmpItem.Count : 0;
		int newCount = Item.ItemManager.Instance.AddItem(ItemID, Amount);
		// Shows something only when the count actually rose. For example, prevCount 2 and newCount
		// 5 shows 3. If AddItem leaves the count unchanged, nothing is shown.
		if ((newCount - prevCount > 0) && ShowPlayer) {

			// if item was first item of its type
			if (tmpItem == null) {
				UIItemGetPanel itemGetPanel = UIGamePanelManager.Instance.Show<UIItemGetPanel> (false);
				// The panel shows the gained amount, not Amount.
				Item.UserItem userItem = new Item.UserItem (ItemID, (newCount - prevCount));
				itemGetPanel.Populate (userItem, false, true, false);
				// This is our reference so we know when the user has closed this panel.
				currentPanel = itemGetPanel;
			} else {
				// Repeat items get the small panel. It is not stored in currentPanel, so the
				// action does not wait for it to close.
				UIItemGetSmallPanel itemGetPanel = UIGamePanelManager.Instance.Show<UIItemGetSmallPanel> (false);
				Item.UserItem userItem = new Item.UserItem (ItemID, (newCount - prevCount));
				itemGetPanel.Populate (userItem);
				//sounds
				AudioService.Instance.UI.PlayUIAudio("ReceiveItem", 0.65f);
				AudioService.Instance.SFX.RequestAndPlaySound (userItem.defn.soundKey, this.transform, 1f, 0f, 1f, false);
			}
		}
	}
	
	/// <summary>
	/// Gets a value indicating whether this instance is finished.
	/// </summary>
	public override bool IsFinished
	{
		get {
			// The current item panel has gone away.
			if (currentPanel == null)
				return true;
			else
				return false;
		}
	}
	
	/// <summary>
	/// Returns an error message if the action has not been set up correctly.
	/// </summary>
	public override string ValidityErrors
	{
		get {
			string strErr = "";
			strErr += base.ValidityErrors;
			if (string.IsNullOrEmpty(ItemID))
				strErr += "\n[Item ID] is not assigned to a string.";
			
			return strErr;
		}
	}
}
