/*
 * Checks that ActionSetTutorialTarget points the HUD tutorial at a room prop. With the player 12
 * units from the lever, the arrow helper shows and the tap symbol is hidden. At 1 unit the arrow
 * hides and the tap symbol shows in TapWorldObject state. The test then checks that the arrow's
 * target is cleared while a banter panel is open and restored once it closes.
 */
using UnityEngine;
using Xunit;

public class J49_TutorialTests : EngineTest
{
    [Fact]
    public void J49_Tutorial_target_trails_the_far_player_and_taps_it_once_near()
    {
        RoomHost.EnterDefaultRoom();
        ExplorableRoomLogic room = ExplorableRoomLogic.instance;
        Transform lever = room.FindProp("NML_Workshop_Lever").transform;
        room.localPlayer.transform.position = lever.position + new Vector3(12f, 0f, 0f);

        var step = new GameObject("TutorialStep").AddComponent<ActionSetTutorialTarget>();
        step.Target = "NML_Workshop_Lever";
        step.Execute();
        EngineStandIn.Run(0.5f);

        TutorialManager tutorial = UIGamePanelManager.Instance.TheHUD.UITutorial;
        Assert.Same(lever.gameObject, tutorial.arrowHelper.targetObject);
        Assert.True(tutorial.arrowHelper.arrowHelperShowing);
        Assert.False(tutorial.tapHelper.tapSymbol.activeSelf);

        room.localPlayer.transform.position = lever.position + new Vector3(1f, 0f, 0f);
        EngineStandIn.Run(0.5f);
        Assert.False(tutorial.arrowHelper.arrowHelperShowing);
        Assert.True(tutorial.tapHelper.tapSymbol.activeSelf);
        Assert.Equal(TapHelper.HelperStates.TapWorldObject, TapHelper.state);

        // A banter over an item got hides the pointer; it comes back once both have closed.
        UIGamePanelManager panels = UIGamePanelManager.Instance;
        panels.Show<UIItemGetPanel>(false);
        panels.Show<UIBanterPanel>(false);
        EngineStandIn.Run(0.5f);
        // Hiding only the item panel is not enough, because the banter is still open and the
        // target stays cleared.
        panels.Hide<UIItemGetPanel>();
        EngineStandIn.Run(0.5f);
        Assert.Null(tutorial.arrowHelper.targetObject);
        panels.Hide<UIBanterPanel>();
        EngineStandIn.Run(0.5f);
        Assert.Same(lever.gameObject, tutorial.arrowHelper.targetObject);
    }
}
