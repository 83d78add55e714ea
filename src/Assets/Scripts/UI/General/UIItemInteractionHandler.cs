/*
 * Opens an item description panel for this slot's user item when a secondary action happens while
 * the item is pressed. The check runs both on press and every frame, so a secondary action during
 * a held press still counts.
 */
using UnityEngine;

[RequireComponent(typeof(UIUserItem))]
public class UIItemInteractionHandler : MonoBehaviour 
{
	
	public UIItemDescriptionPanel panel;
	
	private Item.UserItem userItem;
	
	private bool isDown;
	
	// Use this for initialization
	private void Start () 
	{
		// Read once at Start, so a later change to the slot's item is not seen.
		this.userItem = GetComponent<UIUserItem>().UserItem;
	}
	
	// Update is called once per frame
	private void Update () 
	{
		if(InputManager.Instance.HasSecondaryActionOccurred() && this.panel == null && isDown)
		{
			Show();
		}
	}
	
	private void OnPress(bool isDown)
	{
		this.isDown = isDown;
		
		if(InputManager.Instance.HasSecondaryActionOccurred() && this.panel == null && isDown)
		{
			Show();
		}
	}
	
	/// <summary>
	/// The panel calls this when it hides; clearing panel allows the next open, so at most one
	/// panel is open per slot at a time.
	/// </summary>
	private void OnHide()
	{
		InventoryPanelTouchManager.Instance.isShowingItemInfo = false;
		this.panel = null;
	}
	
	private void Show()
	{
		this.panel = UIGamePanelManager.Instance.Show<UIItemDescriptionPanel>();
		this.panel.Populate(this.userItem.defn);
		// Sets OnHide before anything else can hide the panel, so panel and isShowingItemInfo are
		// reset when it closes.
		this.panel.OnHide = OnHide;
		InventoryPanelTouchManager.Instance.isShowingItemInfo = true;
	}
}
