using System.Collections.Generic;
using System.Linq;
using Item;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

public class J30_CraftingTests : EngineTest
{
    // Picks the item off the HUD's inventory bar (a click) and drops it on the crafting table through UICamera.
    static void DropOnTable(CraftingArea table, string itemKey)
    {
        // First, so a key shown twice on the bar does not throw.
        var barItem = Object.FindObjectsOfType<UIInventoryBarItem>().First(b => b.UIUserItem.UserItem != null && b.UIUserItem.UserItem.ItemKey == itemKey);
        UICamera.Notify(barItem.gameObject, "OnPress", true);
        UICamera.Notify(barItem.gameObject, "OnPress", false);
        UICamera.Notify(table.gameObject, "OnDrop", barItem.gameObject);
        // One frame for the drop to be handled.
        EngineStandIn.Tick(GameBoot.Frame);
    }

    static string BarCount(string itemKey)
    {
        return Object.FindObjectsOfType<UIInventoryBarItem>().First(b => b.UIUserItem.UserItem != null && b.UIUserItem.UserItem.ItemKey == itemKey).GetComponentInChildren<UILabel>().text;
    }

    // The item changes of one transaction: "key=amount" for each package item.
    static string[] PackageChanges(ISFSObject transaction)
    {
        // Reads ITEM_CHANGES arrays; a single ITEM_CHANGE element is not counted here.
        return transaction.GetSFSArray("elements").Cast<ISFSObject>().Where(e => e.ContainsKey("ITEM_CHANGES"))
            .SelectMany(e => e.GetSFSArray("ITEM_CHANGES").Cast<ISFSObject>())
            .Select(c => c.GetUtfString("ITEM_KEY") + "=" + c.GetInt("COUNT")).ToArray();
    }

    // The recipe's ingredients and aether paid in, then hammered until the table sends its transaction.
    static ISFSObject Craft(UICraftingPanel panel)
    {
        CraftingArea table = panel.CraftingArea;
        DropOnTable(table, "ITM_Cog");
        DropOnTable(table, "ITM_Spring");
        // With the table hovered, pressing the meter pours aether into it.
        UICamera.hoveredObject = table.gameObject;
        UICamera.Notify(UIGamePanelManager.Instance.TheHUD.UIAetherMeter.gameObject, "OnPress", true);
        GameBoot.RunUntil(() => table.isReady, 2f);

        table.anim.Play("ANM__HammerTimeReady");
        GameBoot.RunUntil(() => table.HammerTimePanel.activeSelf, 2f);
        // Counted before hammering so that only this craft's requests are looked at.
        int sent = GameServerStandIn.ExtensionRequests.Count;
        GameBoot.RunUntil(() =>
        {
            // One click a frame until a transaction goes out, up to 5 s.
            UICamera.Notify(table.gameObject, "OnClick", null);
            return GameServerStandIn.ExtensionRequests.Skip(sent).Any(r => r.Cmd == "UPDATE_USER_TRANSACTION");
        }, 5f);
        return GameServerStandIn.ExtensionRequests.Skip(sent).First(r => r.Cmd == "UPDATE_USER_TRANSACTION").Params;
    }

    [Fact]
    public void J30_dropping_the_ingredients_and_aether_on_the_table_crafts_the_item_in_one_transaction()
    {
        RoomHost.EnterDefaultRoom();
        var exceptions = new List<string>();
        Application.logMessageReceived += (text, trace, type) => { if (type == LogType.Exception) exceptions.Add(text); };
        UICraftingPanel panel = J29_CraftingBookTests.OpenCraftingTable();
        // Releasing the craft button selects the recipe.
        UICamera.Notify(panel.GetComponentInChildren<CraftSelectedButton>().gameObject, "OnPress", false);
        CraftingArea table = panel.CraftingArea;

        // Paid in (the bar counts what is left), then the table is closed: all comes back and nothing is sent.
        DropOnTable(table, "ITM_Spring");
        Assert.Empty(table.ItemsInPot);
        DropOnTable(table, "ITM_Cog");
        DropOnTable(table, "ITM_Spring");
        // Two springs on the bar, one paid in, so "1" is left.
        Assert.Equal("1", BarCount("ITM_Spring"));
        int sent = GameServerStandIn.ExtensionRequests.Count;
        UICamera.Notify(panel.transform.Find("Close").gameObject, "OnClick", null);
        GameBoot.RunUntil(() => Object.FindObjectOfType<UICraftingPanel>() == null, 5f);
        GameBoot.RunUntil(() => BarCount("ITM_Spring") == "2", 2f);
        // Nothing sent since the close: paid-in items only come back.
        Assert.DoesNotContain(GameServerStandIn.ExtensionRequests.Skip(sent), r => r.Cmd == "UPDATE_USER_TRANSACTION");
        Assert.Equal(HUDMode.Explorable, UIGamePanelManager.Instance.TheHUD.Mode);

        // Opened again, the recipe is crafted twice in a row, the second time with the hammer the avatar held the first.
        panel = J29_CraftingBookTests.OpenCraftingTable();
        for (int craft = 0; craft < 2; craft++)
        {
            UICamera.Notify(panel.GetComponentInChildren<CraftSelectedButton>().gameObject, "OnPress", false);
            // Sorted so element order does not matter; each craft takes 5 aether, 3 cogs and a
            // spring for one lantern, so two take 6 of the 7 cogs.
            Assert.Equal(new[] { "CUR_Aether=-5", "ITM_Cog=-3", "ITM_Lantern=1", "ITM_Spring=-1" }, PackageChanges(Craft(panel)).OrderBy(c => c).ToArray());

            // The crafted item's panel waits for a tap, then the book comes back.
            UIItemGetPanel got = null;
            GameBoot.RunUntil(() => (got = Object.FindObjectOfType<UIItemGetPanel>()) != null, 5f);
            Assert.Equal("Lantern", got.ItemName.text);
            // A tap on the background puts the panel away.
            UICamera.Notify(got.transform.Find("Background").gameObject, "OnClick", null);
            GameBoot.RunUntil(() => Object.FindObjectOfType<UIItemGetPanel>() == null, 2f);
            Assert.Equal(UICraftingPanel.CraftingView.Recipe, panel.craftingView);
            Assert.True(panel.CraftingParypusPagesScrollView.gameObject.activeSelf);
        }
        Assert.Empty(exceptions);
    }
}
