/*
 * Logs in with a "chat" permission and opens the debug overlay. After one second of engine time,
 * it reads each named label of the cloned debug UI. A second toggle followed by one frame must
 * remove the overlay.
 */
using com.bradatec.debug;
using UnityEngine;
using Xunit;

public class J54_DebugOverlayTests : EngineTest
{
    /// <summary>
    /// Finds the overlay's root by its clone name and reads the text of the child with the given
    /// name.
    /// </summary>
    static string Label(string name) => GameObject.Find("UI (debug)(Clone)").transform.Find(name).GetComponent<UILabel>().text;

    [Fact]
    public void J54_Overlay_shows_fps_version_permissions_rp_rooms_and_requests_and_toggles_off()
    {
        GameServerStandIn.LoginVariables["permission"] = "chat";
        GameCore core = GameBoot.Login();

        DebugDisplayController.Toggle();
        EngineStandIn.Run(1f);

        // Expects exactly 30.00 FPS after one second of engine time.
        Assert.Equal("30.00 FPS", Label("Fps"));
        Assert.Equal("App Version: " + core.gameVersion.ApplicationVersion, Label("Version"));
        Assert.Equal("Permissions: chat", Label("Permissions"));
        Assert.StartsWith("Level " + StatsManager.Instance.CurrentLevel + "\n", Label("Rp"));
        Assert.StartsWith("[NumJoined] " + core.SmartFox.JoinedRooms.Count + " room(s)", Label("Rooms"));
        Assert.False(string.IsNullOrEmpty(Label("Requests")));

        DebugDisplayController.Toggle();
        // Unity destroys objects at the end of a frame, so one tick is needed before the root can
        // no longer be found.
        EngineStandIn.Tick(GameBoot.Frame);
        Assert.Null(GameObject.Find("UI (debug)(Clone)"));
    }
}
