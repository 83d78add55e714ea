using Xunit;

public class J20_CommandTests : EngineTest
{
    [Fact]
    public void J20_CommandLinesChangeItemsAndPropsAndAnUnknownOneIsReported()
    {
        Prop lever = InteractionTest.EnterRoom();
        var errors = InteractionTest.Errors();
        int cogs = InteractionTest.Count("ITM_Cog");
        bool done = false;

        CommandManager.Instance.ExecuteCommands(
            "#GiveItem(ITM_Cog, 4)\n#ChangePropState(NML_Workshop.NML_Workshop_Lever, Off)\n#Frobnicate()", () => done = true);
        GameBoot.RunUntil(() => done && lever.stateMachine.CurrentState.StateName == "Off");

        Assert.Equal(cogs + 4, InteractionTest.Count("ITM_Cog"));
        Assert.True(InteractionTest.Sent("UPDATE_USER_TRANSACTION", "ITM_Cog"));
        Assert.Contains(errors, e => e.Contains("Frobnicate"));
    }
}
