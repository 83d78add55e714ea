/*
 * Tests the battle spinner on its own and the overworld spinner opened from a prop. The first test
 * instantiates the battle panel, shows a strike move's three-wedge spinner, stops the hand with a
 * click, and checks that the picked action and the outcome label match the wedge under the hand.
 * The second wires a lever's press trigger to a ShowGamePanel and checks that the overworld
 * spinner opens, turns and closes.
 */
using Battle;
using UnityEngine;
using Xunit;

public class J37_SpinnerTests : EngineTest
{
    [Fact]
    public void J37_AClickStopsTheHandAndPicksTheWedgeUnderIt()
    {
        var panel = Object.Instantiate(Resources.Load<UIBattlePanel>("Prefabs/UI/Panels/UIBattlePanel"));
        // The wedge rates 1, 1 and 2 match the 90, 90 and 180 degree ranges given in the comment
        // below.
        var move = (SpinnerMoveDefn)BaseMoveDefn.FromXml(Xml.XMLNodeHandler.convert(
            "<m typ=\"spn\" key=\"MV_Strike\" spd=\"0.5\"><nam>Strike</nam><a typ=\"S\" rat=\"1\"/><a typ=\"M\" rat=\"1\"/><a typ=\"N\" rat=\"2\"/></m>"));
        string picked = null;
        panel.Spinner.Show(move.ToSpinnerData(), actionType => picked = actionType); // as InRoundState shows it
        EngineStandIn.Run(0.3f);
        Assert.Equal(3, panel.Spinner.GetComponentsInChildren<WedgeController>().Length);

        Input.SetMouseButton(0, true);
        EngineStandIn.Tick(0.02f);
        Input.SetMouseButton(0, false);
        // The hand's angle is read right after the click, shifted back by 90 degrees and wrapped
        // into 0 to 360. For example, a hand at 30 degrees gives Repeat(-60, 360) = 300, which
        // falls in the normal wedge.
        float angle = Mathf.Repeat(panel.Spinner.GetComponentInChildren<HandController>().CurrentAngle - 90f, 360f);
        EngineStandIn.Run(1f);

        // Wedges: special 0-90 degrees, miss 90-180, normal 180-360.
        string expected = angle < 90f ? "S" : angle < 180f ? "M" : "N";
        Assert.Equal(expected, picked);
        Assert.Equal(expected == "S" ? "SPECIAL" : expected == "M" ? "MISS" : "HIT", panel.GetComponentInChildren<BattleUISpinnerOutcomeListener>(true).OutcomeLabel.text);
    }

    [Fact]
    public void J37_APropsTriggerOpensTheOverworldSpinner()
    {
        // As a level designer sets it up: the lever's press trigger clicks a ShowGamePanel of type OverworldSpinner.
        Prop lever = InteractionTest.EnterRoom();
        var press = InteractionTest.AddTrigger<InteractionSystem.Triggers.TriggerGUIPress>(lever);
        press.IsDown = true;
        var opener = new GameObject("SpinnerOpener").AddComponent<ShowGamePanel>();
        opener.panelType = PanelType.OverworldSpinner;
        var open = press.gameObject.AddComponent<ActionSendMessage>();
        open.Target = opener.gameObject;
        open.MethodName = "OnClick";

        UICamera.Notify(press.gameObject, "OnPress", true);
        EngineStandIn.Run(0.1f);
        var panel = Object.FindObjectOfType<UIOverworldSpinnerPanel>();
        var hand = panel.Spinner.GetComponentInChildren<HandController>();
        float angle = hand.CurrentAngle;
        EngineStandIn.Run(0.2f);
        Assert.NotEqual(angle, hand.CurrentAngle); // the hand turns

        UICamera.Notify(panel.transform.Find("Close").gameObject, "OnClick", null);
        EngineStandIn.Run(0.5f);
        Assert.Null(Object.FindObjectOfType<UIOverworldSpinnerPanel>());
    }
}
