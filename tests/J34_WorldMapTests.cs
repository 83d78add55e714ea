/*
 * Uses the map from the inventory bar and checks the region states it shows, and that the HUD
 * switches to map mode. After closing and reopening the map, a release on the beach engine region
 * opens its warp panel, and the warp button moves the player into that room.
 */
using Item;
using Map;
using UnityEngine;
using Xunit;

public class J34_WorldMapTests : EngineTest
{
    [Fact]
    public void J34_the_map_shows_the_regions_and_a_warp_goes_to_the_clicked_regions_room()
    {
        RoomHost.EnterDefaultRoom();
        J27_InventoryBarTests.UseFromBar("ITM_Map");
        EngineStandIn.Tick(GameBoot.Frame);
        var map = Object.FindObjectOfType<UIMapPanel>();
        Region engine = map.RegionsInfomation["NML_BeachEngine"], deck = map.RegionsInfomation["FL_TopDeck"];
        Assert.True(engine.istravelable && engine.engineVisible);
        Assert.True(!deck.istravelable && deck.aetherSwirling);
        // With its collider off, the Evercity region can't receive clicks.
        Assert.False(map.RegionsInfomation["EVR_Evercity"].GetComponent<BoxCollider>().enabled);
        Assert.Equal(HUDMode.Map, UIGamePanelManager.Instance.TheHUD.Mode);

        // Closed with its close control, the HUD is back to the room's; opened again for the warp.
        UICamera.Notify(map.transform.Find("Close").gameObject, "OnClick", null);
        EngineStandIn.Tick(GameBoot.Frame);
        Assert.Null(Object.FindObjectOfType<UIMapPanel>());
        Assert.Equal(HUDMode.Explorable, UIGamePanelManager.Instance.TheHUD.Mode);
        J27_InventoryBarTests.UseFromBar("ITM_Map");
        EngineStandIn.Tick(GameBoot.Frame);
        // The map is looked up again because the closed one was removed, as the null check above
        // shows; the old references would point at the destroyed panel.
        map = Object.FindObjectOfType<UIMapPanel>();
        engine = map.RegionsInfomation["NML_BeachEngine"];

        UICamera.Notify(engine.gameObject, "OnPress", false);
        var warp = map.GetComponentInChildren<WarpPanel>();
        Assert.Equal("Beach Engine", warp.circularText.text);
        Assert.True(warp.WarpSection.activeSelf);

        UICamera.Notify(warp.WarpSection.transform.Find("WarpButton").gameObject, "OnClick", null);
        // Entering the new room may take up to 60 seconds of simulated time.
        GameBoot.RunUntil(() => ExplorableRoomLogic.instance != null && ExplorableRoomLogic.instance.RoomKey == "NML_BeachEngine"
            && GameCore.Instance.CurrentRoomObject != null && GameCore.Instance.CurrentRoomObject.IsReady, 60f);
    }
}
