using System.Linq;
using Item;
using UnityEngine;
using Xunit;

public class J28_AetherMeterTests : EngineTest
{
    [Fact]
    public void J28_held_aether_released_over_the_great_engine_is_donated_and_taken_from_CUR_Aether()
    {
        RoomHost.EnterDefaultRoom();
        Camera cam = Camera.main;
        var engine = new GameObject("GreatEngine");
        int mask = ExplorableRoomLogic.instance.localPlayer.layerMask.value;
        engine.layer = Enumerable.Range(0, 32).First(l => (mask & (1 << l)) != 0);
        engine.AddComponent<BoxCollider>();
        var greatEngine = engine.AddComponent<GreatEngine>();
        engine.transform.position = cam.transform.position + cam.transform.forward * 5f;
        Input.mousePosition = cam.WorldToScreenPoint(engine.transform.position);
        UIAetherMeter meter = UIGamePanelManager.Instance.TheHUD.UIAetherMeter;
        EngineStandIn.Tick(GameBoot.Frame);

        Input.SetMouseButton(0, true);
        UICamera.Notify(meter.gameObject, "OnPress", true);
        EngineStandIn.Run(1f);
        Assert.True(meter.cursorAetherAmount > 1f);
        Input.SetMouseButton(0, false);
        GameBoot.RunUntil(() => greatEngine.aetherLevel > 0f, 2f);

        int aether = ItemManager.Instance.Aether.Count;
        Assert.InRange(aether + greatEngine.aetherLevel, 39f, 41f);
        GameBoot.RunUntil(() => J26_InventoryTests.SentItemChanges().Contains("CUR_Aether=" + aether), 2f);
    }
}
