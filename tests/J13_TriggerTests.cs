using InteractionSystem.Triggers;
using Xunit;

public class J13_TriggerTests : EngineTest
{
    [Fact]
    public void J13_PressedTriggerRunsItsActionsOnlyAsOftenAsAllowed()
    {
        Prop lever = InteractionTest.EnterRoom();
        var press = InteractionTest.AddTrigger<TriggerGUIPress>(lever);
        press.IsDown = true;
        press.AllowedCount = 1;
        var give = press.gameObject.AddComponent<ActionGiveItem>();
        give.ItemID = "ITM_Cog";
        give.Amount = 2;
        give.ShowPlayer = false;
        int cogs = InteractionTest.Count("ITM_Cog");

        UICamera.Notify(press.gameObject, "OnPress", true);
        GameBoot.RunUntil(() => InteractionTest.Sent("UPDATE_USER_TRANSACTION", "ITM_Cog"));
        UICamera.Notify(press.gameObject, "OnPress", true);
        UnityEngine.EngineStandIn.Run(1f);

        Assert.Equal(cogs + 2, InteractionTest.Count("ITM_Cog"));
    }

    [Fact]
    public void J13_FogTriggerFiresWhenTheRoomsFogIsOutsideItsRange()
    {
        InteractionTest.EnterRoom();
        var fog = InteractionTest.AddTrigger<TriggerCheckFogLevels>();
        fog.checkWithinRange = false;
        fog.fogRange = new UnityEngine.Vector2(0.5f, 1f);
        var give = fog.gameObject.AddComponent<ActionGiveItem>();
        give.ItemID = "ITM_Spring";
        give.ShowPlayer = false;
        int springs = InteractionTest.Count("ITM_Spring");

        GameBoot.RunUntil(() => InteractionTest.Count("ITM_Spring") == springs + 1);
    }
}
