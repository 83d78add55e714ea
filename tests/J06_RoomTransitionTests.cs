/*
 * Enters the default room through RoomHost, then uses TransitionManager to move to the default
 * room, to a room key that does not exist, and into a battle whose room is gone. The asserts check
 * the last joined room, the current room object and the message text of the confirmation panel. A
 * failed change is expected to leave the player in NML_Workshop, and during maintenance the
 * maintenance message replaces the plain failure text.
 */
using System.Linq;
using Transition;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class J06_RoomTransitionTests : EngineTest
{
    [Fact]
    public void J06_StartGameChangesIntoTheDefaultRoom()
    {
        GameCore core = RoomHost.EnterDefaultRoom();

        Assert.Equal("NML_Workshop", core.SmartFox.LastJoinedRoom.Name);
        Assert.Equal("NML_Workshop", TransitionManager.CurrentExplorableData.RoomKey);
        // The core's current room object must be the same instance as the explorable room logic,
        // not a copy.
        Assert.Same(ExplorableRoomLogic.instance, core.CurrentRoomObject);
    }

    [Fact]
    public void J06_AFailedRoomChangeShowsTheRetryMessageAndStaysInTheRoom()
    {
        GameCore core = RoomHost.EnterDefaultRoom();

        // This key matches no room, so the join fails and a confirmation panel is expected within
        // ten seconds.
        TransitionManager.GoToExplorableRoom(new ExplorableRoomTransitionData("NML_Nowhere", "defaultSpawn", false, false));
        GameBoot.RunUntil(() => Object.FindObjectOfType<GenericConfirmationPanel>() != null, 10f);
        GenericConfirmationPanel message = Object.FindObjectOfType<GenericConfirmationPanel>();
        Assert.Equal(AetherlightMessage.FailedTransition.ToFormattedMessage(), message.transform.Find("Description").GetComponent<UILabel>().text);

        // Confirming ends the transition, and the last joined room is still the workshop.
        UICamera.Notify(message.transform.Find("Confirm").gameObject, "OnClick", null);
        GameBoot.RunUntil(() => !TransitionManager.IsTransitioning);
        Assert.Equal("NML_Workshop", core.SmartFox.LastJoinedRoom.Name);
    }

    [Fact]
    public void J06_AFailedRoomChangeDuringMaintenanceShowsTheMaintenanceMessage()
    {
        RoomHost.EnterDefaultRoom();
        // A /maintenance answer of true is what turns the failure message into SmartFoxMaintenance
        // instead of FailedTransition.
        GameServerStandIn.OnWeb("/maintenance", (method, url, body) => (200, "{\"maintenance\": true}"));

        // joining a battle whose room is gone fails
        var mob = new Battle.MobData("Automaton", "MOB_Automaton_1", "MOB_Automaton", "NML_Workshop", null, null, null);
        TransitionManager.GoToBattleRoom(new BattleRoomTransitionData("BTL_Workshop", mob, false),
            new ExplorableRoomTransitionData("NML_Workshop", "defaultSpawn", false, true));
        GameBoot.RunUntil(() => Object.FindObjectOfType<GenericConfirmationPanel>() != null, 15f);
        GenericConfirmationPanel message = Object.FindObjectOfType<GenericConfirmationPanel>();
        Assert.Equal(AetherlightMessage.SmartFoxMaintenance.ToFormattedMessage(), message.transform.Find("Description").GetComponent<UILabel>().text);
    }
}
