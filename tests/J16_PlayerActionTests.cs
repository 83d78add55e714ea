using InteractionSystem.Actions;
using InteractionSystem.Triggers;
using UnityEngine;
using Xunit;

public class J16_PlayerActionTests : EngineTest
{
    [Fact]
    public void J16_PlayerActionsSnapTheLocalPlayerAndLockIt()
    {
        InteractionTest.EnterRoom();
        var seat = new GameObject("Seat").transform;
        seat.position = new Vector3(-3, 0, 5);
        seat.eulerAngles = new Vector3(0, 90, 0);
        var press = InteractionTest.AddTrigger<TriggerGUIPress>();
        press.IsDown = true;
        var snap = press.gameObject.AddComponent<ActionPlayerSnapTo>();
        snap.target = seat;
        snap.lockPlayer = true;

        UICamera.Notify(press.gameObject, "OnPress", true);
        LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;
        GameBoot.RunUntil(() => player.IsLocked);
        EngineStandIn.Tick(GameBoot.Frame);

        Assert.Equal(seat.position, player.transform.position);
        Assert.Equal(90f, player.transform.eulerAngles.y, 2);
    }
}
