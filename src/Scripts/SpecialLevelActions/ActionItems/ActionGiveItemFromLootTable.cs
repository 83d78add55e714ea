using InteractionSystem.Actions;
using UnityEngine;
using CinemaDirector;
using System;

/// <summary>
/// Gives the player an item drawn from a loot table.
/// </summary>
[CutsceneItem("Items", "GiveItemFromLootTable", CutsceneItemGenre.GlobalItem)]
public class ActionGiveItemFromLootTable : InteractionSystem.Actions.Action
{
	/// <summary>
	/// The key of the loot table to draw from.
	/// </summary>
	public string lootTableKey = "";

	private UIGamePanel currentPanel;		// Reference to the created panel to wait for.
	private bool awaitingReply;				// True while the loot table request has not yet replied.
	
	/// <summary>
	/// Don't go to the next step until no panel is being displayed.
	/// </summary>
	public override bool IsReady
	{
		get { return currentPanel == null && !awaitingReply; }
	}
	
	/// <summary>
	/// Unlike IsReady, this ignores awaitingReply and only waits on the panel.
	/// </summary>
	public override bool ReadyToEnqueue
	{
		get {
			// Don't allow the actions to continue being added in a sequence while we show the panel for this one.
			return currentPanel == null;
		}
	}
	
	protected override void DoActionImpl(InteractionContext context)
	{
		// An empty key sends nothing and leaves awaitingReply false, so the action finishes at
		// once.
		if(lootTableKey != ""){
			// Set before the request so IsReady and IsFinished hold while the reply is pending.
			// The callback clears it.
			awaitingReply = true;
			// A false return clears the flag right away, so the action does not wait on a reply.
			if (!TAExtensionRequestUtility.GetLootTableRewards(Singleton<GameCore>.Instance.SmartFox, (LootTableRewardsResponse result) => {
				awaitingReply = false;
				// A null result only ends the wait. No panel is shown.
				if(result != null){
					// Only the first reward is shown. Any further entries in rewardItemKeys are
					// not displayed here.
					string itemKey = result.rewardItemKeys[0];
					int quantity = result.rewardQuantities[0];
					bool firstTime = false;

					// The reply's first-time list picks the panel, unlike ActionGiveItem, which
					// checks the local inventory.
					if(result.firstTimeItemsAdded != null){
						for(int i = 0; i < result.firstTimeItemsAdded.Length; i++){
							if(result.firstTimeItemsAdded[i] == itemKey){
								firstTime = true;
								break;
							}
						}
					}

					// if item was first item of its type
					if (firstTime) {
						UIItemGetPanel itemGetPanel = UIGamePanelManager.Instance.Show<UIItemGetPanel> (false);
						Item.UserItem userItem = new Item.UserItem (itemKey, quantity);
						itemGetPanel.Populate (userItem, false, true, false);
						// This is our reference so we know when the user has closed this panel.
						currentPanel = itemGetPanel;
					} else {
						UIItemGetSmallPanel itemGetPanel = UIGamePanelManager.Instance.Show<UIItemGetSmallPanel> (false);
						Item.UserItem userItem = new Item.UserItem (itemKey, quantity);
						itemGetPanel.Populate (userItem);
						//sounds
						AudioService.Instance.UI.PlayUIAudio("ReceiveItem", 0.65f);
						AudioService.Instance.SFX.RequestAndPlaySound (userItem.defn.soundKey, this.transform, 1f, 0f, 1f, false);
					}
				}
			}, lootTableKey))
				awaitingReply = false;
		}
	}
	
	/// <summary>
	/// Gets a value indicating whether this instance is finished.
	/// </summary>
	public override bool IsFinished
	{
		get {
			// The current item panel has gone away.
			if (currentPanel == null && !awaitingReply)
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
			if (string.IsNullOrEmpty(lootTableKey))
				strErr += "\n[Loot Table Key] is not assigned to a string.";
			
			return strErr;
		}
	}
}
