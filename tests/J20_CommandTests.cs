/*
 * Runs a block of newline-separated commands through CommandManager with a completion callback and
 * checks each command's effect. The block includes a quoted argument that contains a space, and an
 * unknown command that must be reported in the errors.
 */
using Xunit;

public class J20_CommandTests : EngineTest
{
    [Fact]
    public void J20_CommandLinesChangeItemsAndPropsAndAnUnknownOneIsReported()
    {
        Prop lever = InteractionTest.EnterRoom();
        var errors = InteractionTest.Errors();
        int cogs = InteractionTest.Count("ITM_Cog"), aether = InteractionTest.Count("CUR_Aether");
        bool done = false;

        CommandManager.Instance.ExecuteCommands(
            "#GiveItem(ITM_Cog, 4)\n#GiveAether(NML_Workshop_Lever, 5)\n#UpdateUserVar(motto, \"half open\")\n"
            + "#ChangePropState(NML_Workshop.NML_Workshop_Lever, Off)\n#Frobnicate()", () => done = true);
        // This is checked right after the call returns, so the aether's particles must exist
        // before ExecuteCommands returns.
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<ParticleController>());
        // The callback sets done. The wait also needs the lever's state change, which may land
        // later than the callback.
        GameBoot.RunUntil(() => done && lever.stateMachine.CurrentState.StateName == "Off");

        Assert.Equal(cogs + 4, InteractionTest.Count("ITM_Cog"));
        Assert.Equal(aether + 5, InteractionTest.Count("CUR_Aether"));
        Assert.Equal("half open", GameServerStandIn.GetUser("tester").GetVariable("motto").GetStringValue());
        Assert.True(InteractionTest.Sent("UPDATE_USER_TRANSACTION", "ITM_Cog"));
        // The unknown #Frobnicate line does not stop the callback, and it is reported by its name
        // among the errors.
        Assert.Contains(errors, e => e.Contains("Frobnicate"));
    }
}
