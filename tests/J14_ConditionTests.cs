/*
 * A trigger that holds both a prop-state condition and an item condition gives its spring only
 * once both conditions hold. The first press comes before the lever is turned Off, so the spring
 * count must not change. After ChangeState("Off"), a second press must add exactly one spring. The
 * resulting counts are then checked against an item-array condition string.
 */
using InteractionSystem.Conditions;
using InteractionSystem.Triggers;
using Xunit;

public class J14_ConditionTests : EngineTest
{
    [Fact]
    public void J14_TriggerRunsOnlyWhenItsPropStateAndItemConditionsHold()
    {
        Prop lever = InteractionTest.EnterRoom();
        var press = InteractionTest.AddTrigger<TriggerGUIPress>();
        // IsDown matches the true argument of the OnPress notifications sent below.
        press.IsDown = true;
        var leverOff = press.gameObject.AddComponent<ConditionOtherState>();
        leverOff.propName = lever.propKey;
        leverOff.stateName = "Off";
        press.gameObject.AddComponent<ConditionHasItem>().ItemKey = "ITM_Cog";
        var give = press.gameObject.AddComponent<ActionGiveItem>();
        give.ItemID = "ITM_Spring";
        give.ShowPlayer = false;
        int springs = InteractionTest.Count("ITM_Spring");

        UICamera.Notify(press.gameObject, "OnPress", true);
        // A full second passes before the count is read, so a give that the conditions failed to
        // block would have had time to land.
        UnityEngine.EngineStandIn.Run(1f);
        Assert.Equal(springs, InteractionTest.Count("ITM_Spring"));

        lever.ChangeState("Off");
        UICamera.Notify(press.gameObject, "OnPress", true);
        // This waits on the count itself rather than a fixed time, since the give can finish some
        // frames after the press.
        GameBoot.RunUntil(() => InteractionTest.Count("ITM_Spring") == springs + 1);

        // Quoted arguments arrive exact: the amounts line up with their items (7 cogs, 3 springs held now).
        Assert.True(ConditionManager.Instance.CheckConditions("#HasItemArray(\"ITM_Cog ITM_Spring\", \"7 3\")"));
        // "7 4" asks for one spring more than is held, so the same check must fail; this shows
        // each amount is matched to the item in the same position.
        Assert.False(ConditionManager.Instance.CheckConditions("#HasItemArray(\"ITM_Cog ITM_Spring\", \"7 4\")"));
    }
}
