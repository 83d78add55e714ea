using System.Collections.Generic;
using Xunit;

public class J01_StartTests : EngineTest
{
    [Fact]
    public void J01_GameCoreConnectsThroughTheServerListLogsInAndReportsEachStatus()
    {
        string asked = null;
        GameServerStandIn.OnWeb("/instances", (method, url, body) =>
        {
            asked = url;
            return (200, "[{\"name\":\"Here\",\"ip\":\"localhost\",\"port\":9933,\"onlinePlayers\":1}]");
        });
        GameCore core = GameCore.Instance;
        var seen = new List<GameStatus>();
        core.OnGameStatusUpdate += seen.Add;

        core.InitialiseAndConnect();
        GameBoot.RunUntil(() => core.Status == GameStatus.LoggedIn);
        core.Login(GameCore.GameZone, "Ann", "secret");
        GameBoot.RunUntil(() => core.Status == GameStatus.Ready);

        Assert.Equal(core.gameVersion.aetherlightApiUrl + "/server/v" + core.gameVersion.ServerVersion + "/instances", asked);
        // LoggingIn and LoggedIn appear twice: once for the automatic login to the login zone, and
        // once for the Login call to the game zone that ends in Ready.
        Assert.Equal(new[] { GameStatus.Connecting, GameStatus.Connected, GameStatus.LoggingIn, GameStatus.LoggedIn,
            GameStatus.LoggingIn, GameStatus.LoggedIn, GameStatus.Ready }, seen);
        Assert.Equal("Ann", core.LocalUser.Name);
        Assert.True(core.IsReadyToTransition);
    }
}
