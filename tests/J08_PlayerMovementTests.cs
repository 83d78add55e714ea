/*
 * Presses at the lever's position, waits for it to switch Off, and then checks that the player
 * stands within 1.5 units of the lever and that the x sent in the "tester" user's variables is
 * within 1.5 of it too.
 */
using UnityEngine;
using Xunit;

public class J08_PlayerMovementTests : EngineTest
{
    [Fact]
    public void J08_PressOnAPropWalksThereSendsThePositionAndRunsItsInteraction()
    {
        RoomHost.EnterDefaultRoom();
        LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;
        Prop lever = ExplorableRoomLogic.instance.FindProp("NML_Workshop_Lever");

        // a short press on the lever, which NGUI delivers to its fall-through object, the player
        RoomHost.PressAt(lever.transform.position);

        GameBoot.RunUntil(() => lever.stateMachine.CurrentState.StateName == "Off", 10f);
        Assert.True(Vector3.Distance(player.position, lever.transform.position) < 1.5f);
        double sentX = GameServerStandIn.GetUser("tester").GetVariable("x").GetDoubleValue();
        Assert.True(System.Math.Abs(sentX - lever.transform.position.x) < 1.5);
    }
}
