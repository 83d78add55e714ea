/*
 * Brings a second user into the room with name, level and avatar variables, right-clicks her to
 * open the info panel, ignores her through the panel's dialog and then sends a report. The
 * MUTE_USER handler writes the named user into the muting user's "mute" variable, or an empty
 * string when CONTROL is false, and the remote player's mute icon is expected to follow that.
 * RightClick and Click drive NGUI directly through UICamera.Notify and a one-frame tick.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class J11_PlayerInfoTests : EngineTest
{
    static UIPlayerInfoPanel RightClick(RemotePlayer player)
    {
        // The screen point is taken one unit above the remote player's position.
        Input.mousePosition = Camera.main.WorldToScreenPoint(player.position + Vector3.up);
        UICamera.currentTouch = new UICamera.MouseOrTouch();
        // NGUI gives mouse buttons negative touch IDs, and -2 is the right button.
        UICamera.currentTouchID = -2;
        // Press and release are sent to the fall-through object one frame apart, the way an NGUI
        // press that hits no widget is delivered.
        UICamera.Notify(UICamera.fallThrough, "OnPress", true);
        EngineStandIn.Tick(GameBoot.Frame);
        UICamera.Notify(UICamera.fallThrough, "OnPress", false);
        UICamera.currentTouch = null;
        return Object.FindObjectOfType<UIPlayerInfoPanel>();
    }

    static void Click(UIPlayerInfoPanel panel, string button)
    {
        UICamera.Notify(panel.transform.Find(button).gameObject, "OnClick", null);
        EngineStandIn.Tick(GameBoot.Frame);
    }

    [Fact]
    public void J11_RightClickShowsTheInfoPanelThatMutesAndReports()
    {
        // the server adds the muted name to the muting user's "mute" variable
        GameServerStandIn.OnExtension("MUTE_USER", (p, u) =>
        {
            GameServerStandIn.SetUserVariables(u.Name, new Dictionary<string, object> { { "mute", p.GetBool("CONTROL") ? p.GetUtfString("USERNAME") : "" } });
            return new Sfs2X.Entities.Data.SFSObject();
        });
        RoomHost.EnterDefaultRoom();
        GameServerStandIn.AddUser("ann", "NML_Workshop");
        GameServerStandIn.SetUserVariables("ann", new Dictionary<string, object>
            { { "spawnPointSet", true }, { "x", 2.0 }, { "y", 0.0 }, { "z", -2.0 }, { "charName", "Ann" }, { "level", 7 }, { "avatar", RoomHost.Avatar } });
        GameBoot.RunUntil(() => Object.FindObjectOfType<RemotePlayer>() != null, 5f);
        // Half a second passes before her label's name and level are read.
        EngineStandIn.Run(0.5f);
        RemotePlayer ann = Object.FindObjectOfType<RemotePlayer>();
        Assert.Equal("Ann", ann.playerLabel.Name.text);
        Assert.Equal("7", ann.playerLabel.LevelText.text);

        UIPlayerInfoPanel panel = RightClick(ann);
        Click(panel, "Buttons/MuteButton");
        // The dialog title is "IGNORE " followed by her charName.
        Assert.Equal("IGNORE Ann", panel.muteDialogPlayerName.text);
        Click(panel, "Mute/Yes");
        GameBoot.RunUntil(() => panel.notificationTitleLabel.text == "PLAYER IGNORED", 5f);
        Assert.True(ann.playerLabel.MuteSprite.activeSelf);

        panel = RightClick(ann);
        panel.reportText.value = "Rude words";
        Click(panel, "Report/Send");
        // Last takes the most recent REPORT_USER request; its USERNAME is the user name "ann", not
        // the displayed "Ann".
        var report = GameServerStandIn.ExtensionRequests.Last(r => r.Cmd == "REPORT_USER").Params;
        Assert.Equal("ann", report.GetUtfString("USERNAME"));
        Assert.Equal("Rude words", report.GetUtfString("MESSAGE"));
    }
}
