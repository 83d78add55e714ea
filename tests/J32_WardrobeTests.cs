/*
 * Opens the wardrobe from the inventory bar and drives it through drops on the hat zone. A hat
 * whose requirements fail raises a notification and stays off, while a hat that passes is equipped
 * and shows in the avatar config. A dye dragged over the zone writes its colour into the equipped
 * hat's item details. The test ends by closing the wardrobe and checking that the HUD's filtered
 * bar includes the map again.
 */
using System.Linq;
using Item;
using UnityEngine;
using Xunit;

public class J32_WardrobeTests : EngineTest
{
    public static GameObject BarItem(string itemKey)
    {
        // First throws when no bar item holds the key, so a missing item fails the test here.
        return Object.FindObjectsOfType<UIInventoryBarItem>().First(b => b.UIUserItem.UserItem != null && b.UIUserItem.UserItem.ItemKey == itemKey).gameObject;
    }

    /// <summary>
    /// A press followed by a release picks the item, as the drops below expect.
    /// </summary>
    static void PickUp(string itemKey)
    {
        UICamera.Notify(BarItem(itemKey), "OnPress", true);
        UICamera.Notify(BarItem(itemKey), "OnPress", false);
    }

    [Fact]
    public void J32_wearing_checks_requirements_and_dyeing_keeps_the_colours_in_the_items_details()
    {
        RoomHost.EnterDefaultRoom();
        ItemManager.Instance.AddItem("HAT_CaptainsCap", 1);
        J27_InventoryBarTests.UseFromBar("ITM_Wardrobe");
        var wardrobe = Object.FindObjectOfType<WardrobeManagerPanel>();
        GameBoot.RunUntil(() => wardrobe.WardrobeAvatarAnimator != null, 5f);
        GameObject hatZone = wardrobe.transform.Find("Stage/HatZone").gameObject;

        PickUp("HAT_CaptainsCap");
        UICamera.Notify(hatZone, "OnDrop", BarItem("HAT_CaptainsCap"));
        Assert.NotNull(Object.FindObjectOfType<GenericNotificationPanel>());
        Assert.Null(wardrobe.currentlyEquippedHat);

        PickUp("HAT_Tricorn");
        UICamera.Notify(hatZone, "OnDrop", BarItem("HAT_Tricorn"));
        Assert.Equal("HAT_Tricorn", wardrobe.currentlyEquippedHat.ItemKey);
        Assert.Contains("HAT_Tricorn", GameCore.Instance.PlayerAvatarConfig.ToString());

        PickUp("DYE_Crimson");
        UICamera.Notify(hatZone, "OnDragOver", BarItem("DYE_Crimson"));
        GameBoot.RunUntil(() => ItemManager.Instance.GetUserItem("HAT_Tricorn").Details.GetAttribute("clr1") != null, 5f);
        // The attribute holds Color.ToString text, so it is compared with the same formatting of
        // red 0.8, green 0.1 and blue 0.1.
        Assert.Equal(new Color(0.8f, 0.1f, 0.1f, 1f).ToString(), ItemManager.Instance.GetUserItem("HAT_Tricorn").Details.GetAttribute("clr1"));
        Assert.Equal(1, ItemManager.Instance.GetUserItem("DYE_Crimson").Count);

        // Closed with its close control: the HUD and its bar are the room's again.
        Assert.DoesNotContain(UIGamePanelManager.Instance.TheHUD.UIInventory.FilteredItems, i => i.ItemKey == "ITM_Map");
        UICamera.Notify(wardrobe.transform.Find("Close").gameObject, "OnClick", null);
        EngineStandIn.Tick(GameBoot.Frame);
        Assert.Null(Object.FindObjectOfType<WardrobeManagerPanel>());
        Assert.Equal(HUDMode.Explorable, UIGamePanelManager.Instance.TheHUD.Mode);
        Assert.Contains(UIGamePanelManager.Instance.TheHUD.UIInventory.FilteredItems, i => i.ItemKey == "ITM_Map");
    }
}
