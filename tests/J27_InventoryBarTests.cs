using System.Collections.Generic;
using System.Linq;
using Item;
using UnityEngine;
using Xunit;

public class J27_InventoryBarTests : EngineTest
{
    [Fact]
    public void J27_the_cog_bar_shows_the_filtered_items_with_counts_scrolls_between_its_ends_and_describes_one()
    {
        RoomHost.EnterDefaultRoom();
        var exceptions = new List<string>();
        // Exceptions thrown in engine callbacks are taken from the log and must be none at the
        // end.
        Application.logMessageReceived += (text, trace, type) => { if (type == LogType.Exception) exceptions.Add(text); };
        UIInventoryBarController bar = UIGamePanelManager.Instance.TheHUD.UIInventory;
        // The bar's order: these keys in this order.
        Assert.Equal(new[] { "ITM_AetherMeter", "ITM_CraftingTable", "ITM_Map", "ITM_Wardrobe", "ITM_ZepplinRadio", "ITM_Cog", "ITM_Spring", "WPN_Wrench" },
            bar.FilteredItems.Select(i => i.ItemKey).ToArray());
        UIInventoryBarItem cog = Object.FindObjectsOfType<UIInventoryBarItem>().Single(b => b.UIUserItem.UserItem != null && b.UIUserItem.UserItem.ItemKey == "ITM_Cog");
        Assert.Equal("7", cog.GetComponentInChildren<UILabel>().text);

        string middle = ItemManager.Instance.middleInventoryItemKey;
        // A positive delta moves the middle item one place toward the start, so its index drops by
        // one.
        UICamera.Notify(cog.gameObject, "OnScroll", 0.5f);
        GameBoot.RunUntil(() => ItemManager.Instance.middleInventoryItemKey != middle, 2f);
        Assert.Equal(bar.FilteredItems.FindIndex(i => i.ItemKey == middle) - 1,
            bar.FilteredItems.FindIndex(i => i.ItemKey == ItemManager.Instance.middleInventoryItemKey));

        // Scrolling on stops while the first item is on the bar, and the other way while the last one is.
        for (int i = 0; i < 4; i++) { UICamera.Notify(cog.gameObject, "OnScroll", 0.5f); EngineStandIn.Run(0.5f); }
        // Index 1, so the first item, ITM_AetherMeter, stays on the bar.
        Assert.Equal("ITM_CraftingTable", ItemManager.Instance.middleInventoryItemKey);
        // Ten steps back are more than the way to the other end needs.
        for (int i = 0; i < 10; i++) { UICamera.Notify(cog.gameObject, "OnScroll", -0.5f); EngineStandIn.Run(0.5f); }
        Assert.Equal(bar.FilteredItems[bar.FilteredItems.Count - 3].ItemKey, ItemManager.Instance.middleInventoryItemKey);

        // One description panel a right click; its close control puts it away, and a press picks a bar item again.
        UIItemDescriptionPanel described = Describe("ITM_Cog");
        Assert.Equal("Cog", described.ItemName.text);
        UICamera.Notify(described.transform.Find("Close").gameObject, "OnClick", null);
        GameBoot.RunUntil(() => Object.FindObjectOfType<UIItemDescriptionPanel>() == null, 2f);
        UICamera.Notify(cog.gameObject, "OnPress", true);
        UICamera.Notify(cog.gameObject, "OnPress", false);
        Assert.Equal(cog, InventoryPanelTouchManager.Instance.SelectedItem);
        Assert.Empty(exceptions);
    }

    // A right click (a long press on touch screens) on the bar's item: the description panels it opens, which are one.
    public static UIItemDescriptionPanel Describe(string itemKey)
    {
        // Uses the first bar item with the key.
        Host.RightClick(J32_WardrobeTests.BarItem(itemKey));
        // Single throws on no panel or on two, so one right click must open exactly one.
        return Object.FindObjectsOfType<UIItemDescriptionPanel>().Single();
    }

    // The bar item used with its description's Use button, which closes the panel.
    public static void UseFromBar(string itemKey)
    {
        UICamera.Notify(Describe(itemKey).UseButton, "OnClick", null);
        // Waits until the Use button has closed the panel.
        GameBoot.RunUntil(() => Object.FindObjectOfType<UIItemDescriptionPanel>() == null, 2f);
    }
}
