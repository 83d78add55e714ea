/*
 * Holds the category assigned to one filter tab and passes it to the owning filter when the tab is
 * used.
 */
using Item;
using UnityEngine;
using UnityEngine.Serialization;

public class InventoryPanelFilterButton : MonoBehaviour
{
    public InventoryPanelFilter filter;
    public UISprite sprite;
    public UIButton button;
    /// <summary>
    /// Holds the enum's default value until SetCategory assigns one.
    /// </summary>
    private ItemCategory category;

    /// <summary>
    /// Called by the filter while it rebuilds tabs; it sets the icon and enables the button.
    /// </summary>
    public void SetCategory(ItemCategory category, string spriteName)
    {
        this.category = category;
        sprite.spriteName = spriteName;
        button.enabled = true;
    }

    /// <summary>
    /// Closes the filter tongue and scrolls the bar to this category.
    /// </summary>
    public void SetFilterToCategory()
    {
        filter.SetToCategory(category);
    }
}
