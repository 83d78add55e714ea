/*
 * Manages the sliding filter tongue of the inventory bar. Each time the tongue opens, it rebuilds
 * one button per sprite-backed item category found in the bar's filtered items. Choosing a button
 * closes the tongue and scrolls the bar to that category.
 */
using System.Collections.Generic;
using Item;
using UnityEngine;

public class InventoryPanelFilter : MonoBehaviour
{
    public InventoryPanelFilterButton[] buttons;
    public UIInventoryBarController inventoryBarController;
    public TweenPosition tweenTongue;
    public UISprite Arrow;
    /// <summary>
    /// Tracks the open state separately from the tween and flips on every toggle.
    /// </summary>
    private bool tongueOpen;

    private List<ItemCategory> categories = new List<ItemCategory>();

    private void Start()
    {
        CheckWhatFiltersShouldBeAvailable();
    }

    /// <summary>
    /// Each toggle flips the tween, plays a sound and swaps the arrow sprite; filters are rebuilt
    /// only on opening.
    /// </summary>
    public void ToggleTongue()
    {
        tweenTongue.Toggle();
        AudioService.Instance.UI.PlayUIAudio("InventoryFilter");
        tongueOpen = !tongueOpen;

        if (tongueOpen)
        {
            Arrow.spriteName = "UI_HUD_TAB_IconDown";
            CheckWhatFiltersShouldBeAvailable();
        }
        else
        {
            Arrow.spriteName = "UI_HUD_TAB_IconUp";
        }
    }

    public void CloseTongue()
    {
        // Closes only after the opening tween has fully reached its end value, so a tongue still
        // animating open stays open.
        if (tongueOpen && tweenTongue.value == tweenTongue.to)
        {
            ToggleTongue();
        }
    }

    /// <summary>
    /// Hides every button, then fills buttons in order with the first appearance of each category
    /// that has a sprite. For example, items Weapon, Weapon, Clothes fill button 0 with Weapon and
    /// button 1 with Clothes, and the method returns true. It returns false when no button is
    /// shown.
    /// </summary>
    public bool CheckWhatFiltersShouldBeAvailable()
    {
        int index = -1;
        categories.Clear();

        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < inventoryBarController.FilteredItems.Count; i++)
        {
            // Stops once the last button has been filled, so categories beyond the button count
            // are dropped.
            if (index >= buttons.Length - 1) break;

            ItemCategory category = inventoryBarController.FilteredItems[i].defn.category;
            string spriteName = GetCategorySprite(category);

            // Categories without a sprite never get a button.
            if (spriteName == "") continue;

            if (!categories.Contains(category))
            {
                index++;
                categories.Add(category);
                buttons[index].gameObject.SetActive(true);
                buttons[index].SetCategory(category, spriteName);
            }
        }

        return index > -1;
    }

    public void SetToCategory(ItemCategory category)
    {
        var ch = UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Crafting;
        if (ch)
        {
            var cp = UIGamePanelManager.Instance.GetPanel<UICraftingPanel>(true) != null;
        }

        if (tongueOpen)
        {
            ToggleTongue();
        }

        // Scrolling happens after the tongue closes, whether or not it was open.
        inventoryBarController.ScrollToType(category);
    }

    /// <summary>
    /// Returns an empty string for any category without a tab icon, which the caller treats as no
    /// button.
    /// </summary>
    private string GetCategorySprite(ItemCategory category)
    {
        switch (category)
        {
            case ItemCategory.Useable:
                return "UI_HUD_TAB_IconItems";

            case ItemCategory.Weapon:
                return "UI_HUD_TAB_IconWeapons";

            case ItemCategory.Clothes:
                return "UI_HUD_TAB_IconCostumes";

            case ItemCategory.DyePack:
                return "UI_HUD_TAB_IconDyes";

            case ItemCategory.Functional:
                return "UI_HUD_TAB_IconKey";

            default:
                return "";
        }
    }
}
