using System;
using Transition;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Boots the game as its start does (GameCore connects to the server stand-in and logs in) for the tests.
public static class GameBoot
{
    public const float Frame = 1f / 30f;

    public static void RunUntil(Func<bool> done, float maxSeconds = 30f)
    {
        // Each tick is one 30 fps frame, so the default 30 s allows about 900 ticks. done is
        // checked before every tick, so a condition that is already true runs none.
        for (float t = 0; t < maxSeconds && !done(); t += Frame)
        {
            EngineStandIn.Tick(Frame);
        }
        // Checked again so that a timeout fails the test instead of returning quietly.
        Assert.True(done(), "timed out");
    }

    // Connected and logged in to the login zone, as the login screen finds the game.
    public static GameCore Connect()
    {
        GameCore core = GameCore.Instance;
        core.InitialiseAndConnect();
        // Connecting ends logged in to the login zone. The game zone login comes later, in Login.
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

    // The host's part for room scenes (not written): what one holds comes from the view Rooms/<scene>, as its root "Level".
    public static void HostRoomScenes()
    {
        // Registered on every call and never removed, so call this once per test.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (Resources.Load("Rooms/" + scene.name) is GameObject room)
                UnityEngine.Object.Instantiate(room).name = "Level";
        };
    }
}

public static class RoomHost
{
    // What the server keeps in a user's "avatar" variable.
    public const string Avatar = "<config gen=\"M\"><slot id=\"Body\"><uitem itemkey=\"BODY_StarterRags\" count=\"0\"><details /></uitem></slot>"
        + "<slot id=\"Head\"><uitem itemkey=\"HEAD_Normal\" count=\"0\"><details /></uitem></slot></config>";

    // A short press of the mouse over a place in the room, which NGUI delivers to its fall-through object, the player.
    public static void PressAt(Vector3 world)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(world);
        UICamera.Notify(UICamera.fallThrough, "OnPress", true);
        // 0.2 s of game time between press and release, which keeps it a short press.
        EngineStandIn.Run(0.2f);
        UICamera.Notify(UICamera.fallThrough, "OnPress", false);
    }

    // In the default room, as after Play.
    public static GameCore EnterDefaultRoom(string name = "tester")
    {
        // Set before login so that the server hands this avatar to the user at login.
        GameServerStandIn.LoginVariables["avatar"] = Avatar;
        // Hooked before StartGame so the room scene's load is caught.
        GameBoot.HostRoomScenes();
        GameCore core = GameBoot.Login(name);
        core.StartGame();
        // Loading the room is given 60 s instead of the default 30.
        GameBoot.RunUntil(() => core.CurrentRoomObject != null && core.CurrentRoomObject.IsReady, 60f);
        GameBoot.RunUntil(() => !TransitionManager.IsTransitioning);
        return core;
    }
}
