/*
 * Actions on one trigger run in ascending Weight order, each starting only after the one before it
 * finishes. Here the timed move runs first (weight 1), then the crate is hidden (weight 2), then
 * the lever changes state (weight 3), although the hide is added to the trigger first.
 */
using InteractionSystem.Triggers;
using UnityEngine;
using Xunit;

public class J15_ObjectActionTests : EngineTest
{
    [Fact]
    public void J15_ObjectActionsRunInWeightOrderEachWaitingForTheLastToFinish()
    {
        Prop lever = InteractionTest.EnterRoom();
        var crate = new GameObject("Crate");
        var dock = new GameObject("Dock").transform;
        dock.position = new Vector3(4, 0, 0);
        var press = InteractionTest.AddTrigger<TriggerGUIPress>();
        press.IsDown = true;
        var hide = press.gameObject.AddComponent<ActionSetActiveGameObject>();
        hide.Target = crate;
        hide.state = false;
        // Weight 2 puts the hide after the move, even though it is added before it.
        hide.Weight = 2;
        var move = press.gameObject.AddComponent<ActionMoveToPoint>();
        move.Target = crate;
        move.destination = dock;
        move.moveMethod = ActionMoveToPoint.MoveMethod.Timed;
        // The assertion below reads value as the move's duration. Half a second in, the crate
        // should be about halfway from x=0 to the dock at x=4, near x=2, hence the range 1 to 3.
        move.value = 1f;
        move.Weight = 1;
        var other = press.gameObject.AddComponent<ActionChangeOtherState>();
        other.propName = lever.propKey;
        other.stateName = "Off";
        other.Weight = 3;

        UICamera.Notify(press.gameObject, "OnPress", true);
        EngineStandIn.Run(0.5f);
        // The crate is still active at 0.5 s, which shows the hide waits for the move to end.
        Assert.True(crate.activeSelf);
        Assert.InRange(crate.transform.position.x, 1f, 3f);

        // The lever change has the highest weight, so once it lands the hide and the move must
        // both be done; x is compared to 3 decimal places.
        GameBoot.RunUntil(() => lever.stateMachine.CurrentState.StateName == "Off");
        Assert.False(crate.activeSelf);
        Assert.Equal(4f, crate.transform.position.x, 3);
    }
}
