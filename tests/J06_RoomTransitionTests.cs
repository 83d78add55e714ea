using System.Linq;
using Transition;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The host's part for room scenes (scenes are not written): when a room scene loads, build what it holds
// from the view Rooms/<scene> as its root "Level", as the example does.
public static class RoomHost
{
    // What the server keeps in a user's "avatar" variable.
    public const string Avatar = "<config gen=\"M\"><slot id=\"Body\"><uitem itemkey=\"BODY_StarterRags\" count=\"0\"><details /></uitem></slot>"
        + "<slot id=\"Head\"><uitem itemkey=\"HEAD_Normal\" count=\"0\"><details /></uitem></slot></config>";

    public static GameCore EnterDefaultRoom(string name = "tester")
    {
        GameServerStandIn.LoginVariables["avatar"] = Avatar;
        // a test that ended mid-transition leaves this static set: the engine reset does not reach the game's statics
        typeof(TransitionManager).GetProperty("IsTransitioning").SetValue(null, false);
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            var view = Resources.Load("Rooms/" + scene.name) as GameObject;
            if (view != null)
                ((GameObject)Object.Instantiate(view)).name = "Level";
        };
        GameCore core = GameBoot.EnterDefaultRoom(name);
        GameBoot.RunUntil(() => !TransitionManager.IsTransitioning);
        return core;
    }
}

public class J06_RoomTransitionTests : EngineTest
{
    [Fact]
    public void J06_StartGameChangesIntoTheDefaultRoom()
    {
        GameCore core = RoomHost.EnterDefaultRoom();

        Assert.Equal("NML_Workshop", core.SmartFox.LastJoinedRoom.Name);
        Assert.Equal("NML_Workshop", TransitionManager.CurrentExplorableData.RoomKey);
        Assert.Same(ExplorableRoomLogic.instance, core.CurrentRoomObject);
    }
}
