/*
 * Handles pointer events on one attachment slot of the wardrobe avatar and turns them into equip,
 * dye, rotate and spray actions on the manager panel. Press and drop equip a selected clothing
 * item. Hovering or dragging a selected dye pack moves its icon onto the spray can and starts
 * spraying that slot. Update merges drag-over with the touch press state, keeps spraying and
 * scales spray speed from horizontal mouse speed. It also ends dyeing when the mouse is released
 * near the bottom of the screen, while drags with no visible spray can rotate the avatar.
 */
using System.Collections.Generic;
using UnityEngine;

public class WardrobeInteractionReciever : MonoBehaviour
{
    [SerializeField]
    public VisualAvatar.AttachmentSlot AttachmentSlot = VisualAvatar.AttachmentSlot.Hat;

    public WardrobeManagerPanel Manager;

    bool hover = false;
    bool _isDraggingOver = false;
    bool _mouseDown = false;

    /// <summary>
    /// Turns horizontal mouse speed into spray speed: a Mouse X axis of 0.5 over a 0.02 s frame is
    /// 25 units/s, times 0.0001 gives 0.0025.
    /// </summary>
    float multipler = 1f / 10000f;

    float residualDrag = 0f;
    Vector3 lastPosition;
    
    // Use this for initialization
    void Start()
    {
        if (Manager == null)
            Debug.LogError("uicustomizerpanel not assigned, check inspector");
    }

    void OnPress(bool isPressed)
    {
        // Touch IDs -1 and 0 count as primary; a press from any other ID only clears _mouseDown.
        bool isPrimaryTouch = UICamera.currentTouchID == -1 || UICamera.currentTouchID == 0;
        _mouseDown = isPressed && isPrimaryTouch;

        if (isPrimaryTouch)
        {
            // OnPress fires on both press and release, so the link is retried each time; its
            // result is ignored here.
            Manager.wardrobePointsManager.TryReestablishingLinkWithSprayCan(AttachmentSlot);

            if (InventoryPanelTouchManager.Instance.IsItemSelected)
            {
                Item.UserItem ui = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;

                // Equipping is blocked while dyeing is locked, and the item is deselected
                // afterwards so the next press does not apply it again.
                if (Manager.wardrobePointsManager.lockDyeProcess == false && Manager.CheckIfItemCategoryIsType(ui, Item.ItemCategory.Clothes) == true)
				{
                    Manager.ChangeAvatar(ui);
                    InventoryPanelTouchManager.Instance.Deselect();
                }
            }
        }
    }

    /// <summary>
    /// Uses the same equip rule as OnPress but without the primary-touch check.
    /// </summary>
    void OnDrop(GameObject go)
    {
        if (InventoryPanelTouchManager.Instance.IsItemSelected)
        {
            Item.UserItem ui = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;

            if (Manager.wardrobePointsManager.lockDyeProcess == false && Manager.CheckIfItemCategoryIsType(ui, Item.ItemCategory.Clothes) == true)
			{
                Manager.ChangeAvatar(ui);
                InventoryPanelTouchManager.Instance.Deselect();
            }
        }
    }

    private void OnHover(bool isOver)
    {
        // ignore on touch platforms
        if (Utils.IsTouch) {
            // On touch, hover stays false, so the hover branch in Update never runs there.
            return;
        }

        hover = isOver;
        
        if (hover)
        {
            CheckHeldItem();

            if (InventoryPanelTouchManager.Instance.IsItemSelected == false)
                return;

            Item.UserItem ui = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;

            if (Manager.CheckIfItemCategoryIsType(ui, Item.ItemCategory.DyePack))
            {
                List<Color> colorSet = Manager.DyeItemToColor(ui);
                // Expects at least two colors: index 0 is primary, index 1 secondary; Update
                // passes false where this passes true.
                Manager.wardrobePointsManager.StartSpraying(AttachmentSlot, colorSet[0], colorSet[1], ui, true);
                Manager.SprayCan.CurrentCloudColor = colorSet[0];
            }
        }
    }

    // MOUSE or TOUCH over the panel
    private void OnDragOver(GameObject d)
    {
        CheckHeldItem();
        _isDraggingOver = true;
    }

    private void OnDragOut()
    {
        CheckHeldItem();
        _isDraggingOver = false;
    }
    
    /// <summary>
    /// When the held item is a dye pack, hides its inventory icon and puts that texture on the
    /// spray can; any other item is left alone.
    /// </summary>
    private void CheckHeldItem()
    {
        if (InventoryPanelTouchManager.Instance.IsItemSelected)
        {
            Item.UserItem ui = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
            
            if (Manager.CheckIfItemCategoryIsType(ui, Item.ItemCategory.DyePack))
            {
                Texture texture = InventoryPanelTouchManager.Instance.HideIcon();
                Manager.SprayCan.SprayCanTexture.mainTexture = texture;
            }
        }
    }

    void Update () 
    {
        bool over = _isDraggingOver;
        
        if (Utils.IsTouch)
        {
            // Touch has no hover, so a held primary press counts as being over the slot.
            over = over || _mouseDown;
        }
        
        if (over)
        {
            if(InventoryPanelTouchManager.Instance.IsItemSelected)
            {
                CheckHeldItem();
                Item.UserItem ui = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;

                if (Manager.CheckIfItemCategoryIsType(ui, Item.ItemCategory.DyePack))
                {
                    List<Color> colorSet = Manager.DyeItemToColor(ui);
                    Manager.SprayCan.CurrentCloudColor = colorSet[0];
                    Manager.wardrobePointsManager.StartSpraying(AttachmentSlot, colorSet[0], colorSet[1], ui, false);
                    // Returning skips the speed tracking and the release check for this frame.
                    return;
                }
            }

            if (Manager.wardrobePointsManager.TryReestablishingLinkWithSprayCan(AttachmentSlot))
            {
                return;
            }
        }

        if (_mouseDown && hover)
        {
            Manager.wardrobePointsManager.TryReestablishingLinkWithSprayCan(AttachmentSlot);
            CheckHeldItem();
        }

        // if we're actually spraying, we also track the movement speed of the mouse to determine the speed of moving spray cloud
        if(Manager.SprayCan.spraying)
        {
            // Example: Mouse X of 2 over 0.016 s gives 125 × 0.0001 = 0.0125, which the next check
            // clamps to 0.01.
            float magnitude = Mathf.Abs(((Input.GetAxis("Mouse X") / Time.deltaTime) * multipler));

            if(magnitude >= 0.01f)
            {
                magnitude = 0.01f;
            }

            Manager.wardrobePointsManager.SetMultipler(magnitude);
        }

        if (InventoryPanelTouchManager.Instance.showingUIDescriptionPanel)
        {
            // Forces the spray can off every frame while the description panel is open.
            Manager.SprayCan.SetState(false, false);
        }

        if(Input.GetMouseButtonUp(0))
        {
            // Polls the left-button release anywhere on screen, not only over this object.
            OnMouseUp();
        }
    }

    void OnMouseUp()
    {
        //remembering the current Mouse.Y, wether or not we are on a touch device or using a mouse.
        float YPos = Input.mousePosition.y;

        //the Y pos is normalized and checked against 19,85% of the screen height. When it gets lower than that we switch off ongoing dyeing.
        if ((YPos/Screen.height) <= 0.1985f)
        {
            // mousePosition.y counts from the bottom: on a 1080-pixel screen the cutoff is about
            // 214 px, so a release at y = 200 (0.185) ends dyeing.
            Manager.wardrobePointsManager.SwitchOffDyeTime();
        }
    }

    void OnDrag(Vector2 dragAmount) 
    {
        // limit scroll speed if scrolling to right, don't limit if scrolling to left
        if (dragAmount.x > 0)
        {
            // Example: x = 30 becomes 15, then is clamped to 10; x = -30 skips halving and clamps
            // to -10. Rotation uses the negated value.
            dragAmount *= 0.5f;
        }

        dragAmount.x = Mathf.Clamp(dragAmount.x, -10f, 10f);

        if (Manager.SprayCan.SprayCan.activeSelf == false)
        {
            Manager.AvatarRotation.RotateByAmount(-dragAmount.x, true);    
        }
    }
}
