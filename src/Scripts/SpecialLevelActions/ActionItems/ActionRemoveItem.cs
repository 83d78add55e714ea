using InteractionSystem.Actions;
using Item;
using UnityEngine;
using CinemaDirector;

/// <summary>
/// Removes an item from the player by ID.
/// </summary>
[CutsceneItem("Items", "RemoveItem", CutsceneItemGenre.GlobalItem)]
public class ActionRemoveItem : InteractionSystem.Actions.Action
{
	/// <summary>
	/// The item ID to remove.
	/// </summary>
	public string ItemID;
	/// <summary>
	/// A positive count to remove. It is negated before AddItem, so a negative value would add
	/// items.
	/// </summary>
	public int Amount;
	
	protected override void DoActionImpl(InteractionContext context)
	{
		// negate amount to remove it
		ItemManager.Instance.AddItem(ItemID, -Amount);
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
				strErr += "\n[Item Key] is not assigned to a string value.";
			
			return strErr;
		}
	}
}
