/*
 * Forwards NGUI press, drag and scroll events on an inventory bar item to the
 * InventoryPanelTouchManager singleton and registers itself as the selected bar item before each
 * press; the sibling UIUserItem is looked up once and cached.
 */
using Item;
using UnityEngine;

public class UIInventoryBarItem : MonoBehaviour
{
    public UITexture item;
    public UISprite frame;
    public UILabel itemCount;
    public UISprite countFrame;

    private UIUserItem uiUserItem;

    public UIUserItem UIUserItem
    {
        get
        {
            if (uiUserItem == null)
            {
                uiUserItem = this.GetComponent<UIUserItem>();
            }
            return uiUserItem;
        }
    }

    private InventoryPanelTouchManager manager
	{
		get
		{
			return InventoryPanelTouchManager.Instance;
		}
	}

	void OnPress( bool down )
	{
		manager.selectedBarItem = this;
		manager.OnPressItem( down, UICamera.currentTouchID );
	}

	void OnDrag( UnityEngine.Vector2 amount )
	{
		manager.OnDragItem( amount, UICamera.currentTouchID );
	}

	void OnScroll( float delta )
	{
		manager.OnScroll( delta );
	}
}
