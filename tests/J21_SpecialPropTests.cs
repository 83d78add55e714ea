/*
 * A crane claw move holds back the following ChangeState until the claw reaches its target. The
 * claw starts at (1,2,1), and the horizontal target (3,4) is applied as x and z, with the claw's y
 * of 2 kept.
 */
using InteractionSystem.Triggers;
using UnityEngine;
using Xunit;

public class J21_SpecialPropTests : EngineTest
{
    [Fact]
    public void J21_CraneClawReachesItsTargetBeforeThePropChangesState()
    {
        Prop lever = InteractionTest.EnterRoom();
        var claw = new GameObject("Claw").AddComponent<CraneClawDriver>();
        claw.transform.position = new Vector3(1, 2, 1); // placed after Awake, as a prop is
        var press = InteractionTest.AddTrigger<TriggerGUIPress>(lever);
        press.IsDown = true;
        var move = press.gameObject.AddComponent<ActionCraneClawMoveHorizontal>();
        move.driver = claw;
        move.position = new Vector2(3, 4);
        move.speed = 2;
        press.gameObject.AddComponent<ActionChangeState>().StateName = "Off";

        UICamera.Notify(press.gameObject, "OnPress", true);
        EngineStandIn.Run(1f);
        // After one second the lever is still On: the claw has about 3.6 units to cover, the
        // square root of 2² + 3², at speed 2.
        Assert.Equal("On", lever.stateMachine.CurrentState.StateName);

        GameBoot.RunUntil(() => lever.stateMachine.CurrentState.StateName == "Off");
        // Vector2(3,4) becomes x=3 and z=4, with y kept at 2.
        Assert.True(Vector3.Distance(new Vector3(3, 2, 4), claw.transform.position) < 0.01f);
    }
}
