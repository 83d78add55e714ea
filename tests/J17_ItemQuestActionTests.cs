using InteractionSystem.Actions;
using InteractionSystem.Triggers;
using Xunit;

public class J17_ItemQuestActionTests : EngineTest
{
    [Fact]
    public void J17_ItemAndQuestActionsChangeItemsAndGlobalsOnTheServer()
    {
        InteractionTest.EnterRoom();
        var press = InteractionTest.AddTrigger<TriggerGUIPress>();
        press.IsDown = true;
        var give = press.gameObject.AddComponent<ActionGiveItem>();
        give.ItemID = "ITM_Cog";
        give.Amount = 3;
        give.ShowPlayer = false;
        var take = press.gameObject.AddComponent<ActionRemoveItem>();
        take.ItemID = "ITM_Spring";
        take.Amount = 1;
        var global = press.gameObject.AddComponent<ActionSetUserQuestGlobal>();
        global.VarName = "workshopLever";
        global.Value = "pulled";
        int cogs = InteractionTest.Count("ITM_Cog"), springs = InteractionTest.Count("ITM_Spring");

        UICamera.Notify(press.gameObject, "OnPress", true);
        GameBoot.RunUntil(() => InteractionTest.Sent("UPDATE_USER_TRANSACTION", "ITM_Spring"));

        Assert.Equal(cogs + 3, InteractionTest.Count("ITM_Cog"));
        Assert.Equal(springs - 1, InteractionTest.Count("ITM_Spring"));
        Assert.True(InteractionTest.Sent("UPDATE_USER_TRANSACTION", "ITM_Cog"));
        Assert.Contains("workshopLever", GameServerStandIn.GetUser("tester").GetVariable("globals").GetStringValue());
    }
}
