/*
 * Drags aether from the HUD meter onto the Great Engine in the beach engine room and checks that
 * exactly one donation happens. The engine's level stays put after a further second, CUR_Aether
 * plus that level sums to about 40, and the lowered CUR_Aether total is sent to the server.
 */
using System.Linq;
using Item;
using Transition;
using UnityEngine;
using Xunit;

public class J28_AetherMeterTests : EngineTest
{
    [Fact]
    public void J28_held_aether_released_over_the_great_engine_is_donated_and_taken_from_CUR_Aether()
    {
        RoomHost.EnterDefaultRoom();
        CommandManager.Instance.ExecuteCommands("#ChangeRoom(NML_BeachEngine)");
        GameBoot.RunUntil(() => ExplorableRoomLogic.instance != null && ExplorableRoomLogic.instance.RoomKey == "NML_BeachEngine"
            && GameCore.Instance.CurrentRoomObject != null && GameCore.Instance.CurrentRoomObject.IsReady && !TransitionManager.IsTransitioning, 60f);
        Camera cam = Camera.main;
        var greatEngine = Object.FindObjectOfType<GreatEngine>();
        // The cursor is put over the engine's screen point, and a frame is ticked before the press
        // so the later release happens with the cursor there.
        Input.mousePosition = cam.WorldToScreenPoint(greatEngine.transform.position);
        UIAetherMeter meter = UIGamePanelManager.Instance.TheHUD.UIAetherMeter;
        EngineStandIn.Tick(GameBoot.Frame);

        Input.SetMouseButton(0, true);
        UICamera.Notify(meter.gameObject, "OnPress", true);
        EngineStandIn.Run(1f);
        Assert.True(meter.cursorAetherAmount > 1f);
        Input.SetMouseButton(0, false);
        GameBoot.RunUntil(() => greatEngine.aetherLevel > 0f, 2f);
        float donated = greatEngine.aetherLevel;
        EngineStandIn.Run(1f);

        // One donation: the engine holds what was taken from CUR_Aether, no more.
        int aether = ItemManager.Instance.Aether.Count;
        Assert.Equal(donated, greatEngine.aetherLevel);
        Assert.InRange(aether + greatEngine.aetherLevel, 39f, 41f);
        GameBoot.RunUntil(() => J26_InventoryTests.SentItemChanges().Contains("CUR_Aether=" + aether), 2f);
    }
}
