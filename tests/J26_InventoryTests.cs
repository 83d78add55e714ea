/*
 * Checks that the user's items load after login, and that adding items caps the count, fires the
 * item-changed event and sends the new total to the server. SentItemChanges reads those totals
 * back from the recorded requests and is shared with the aether test.
 */
using System.Linq;
using Item;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

public class J26_InventoryTests : EngineTest
{
    // The item changes of the UPDATE_USER_TRANSACTION requests sent so far: "key=count" each.
    public static string[] SentItemChanges()
    {
        // Only elements holding a single ITEM_CHANGE are read; an element that holds only an
        // ITEM_CHANGES array is skipped.
        return GameServerStandIn.ExtensionRequests.Where(r => r.Cmd == "UPDATE_USER_TRANSACTION")
            .SelectMany(r => r.Params.GetSFSArray("elements").Cast<ISFSObject>())
            .Where(e => e.ContainsKey("ITEM_CHANGE")).Select(e => e.GetSFSObject("ITEM_CHANGE"))
            .Select(c => c.GetUtfString("ITEM_KEY") + "=" + c.GetInt("COUNT")).ToArray();
    }

    [Fact]
    public void J26_items_load_after_login_and_an_added_item_is_capped_announced_and_sent()
    {
        GameBoot.Login();
        ItemManager items = ItemManager.Instance;
        GameBoot.RunUntil(() => items.IsUserItemsReady, 5f);
        Assert.Equal("Cog", items.GetUserItem("ITM_Cog").defn.name);
        Assert.Equal(7, items.GetUserItem("ITM_Cog").Count);

        UserItem announced = null;
        items.ItemChangedEvent.Subscribe(ui => announced = ui);
        // With 7 cogs, adding 500 would make 507; AddItem returns 99, the capped count, and the
        // total sent to the server must match it.
        Assert.Equal(99, items.AddItem("ITM_Cog", 500));
        GameBoot.RunUntil(() => SentItemChanges().Contains("ITM_Cog=99"), 5f);

        Assert.Equal("ITM_Cog", announced.ItemKey);
        Assert.Equal(99, items.GetUserItem("ITM_Cog").Count);
    }
}
