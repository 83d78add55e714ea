using System;
using UnityEngine;
using Xunit;

// Boots the game as its start does (GameCore connects to the server stand-in and logs in) for the tests.
public static class GameBoot
{
    public const float Frame = 1f / 30f;

    public static void RunUntil(Func<bool> done, float maxSeconds = 30f)
    {
        for (float t = 0; t < maxSeconds && !done(); t += Frame)
        {
            EngineStandIn.Tick(Frame);
        }
        Assert.True(done(), "timed out");
    }

    // Connected and logged in to the login zone, as the login screen finds the game.
    public static GameCore Connect()
    {
        GameCore core = GameCore.Instance;
        core.InitialiseAndConnect();
        RunUntil(() => core.Status == GameStatus.LoggedIn);
        return core;
    }

    // Logged in to the game zone with the managers ready.
    public static GameCore Login(string name = "tester")
    {
        GameCore core = Connect();
        core.Login(GameCore.GameZone, name, "secret");
        RunUntil(() => core.Status == GameStatus.Ready);
        return core;
    }

    // In the default room, as after Play.
    public static GameCore EnterDefaultRoom(string name = "tester")
    {
        GameCore core = Login(name);
        core.StartGame();
        RunUntil(() => core.CurrentRoomObject != null && core.CurrentRoomObject.IsReady, 60f);
        return core;
    }
}
