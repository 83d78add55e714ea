/*
 * Checks two dialogue paths. A banter panel built straight from an ExecutionGraph shows its line
 * and choices, and a choice that leads to a GiveItem node gives that node's items. A begin-dialog
 * action marked obsolete moves the player camera to a shot and opens a dialog panel that a tap
 * ends. LoginWithUI gives the banter test its UI and user items without entering a room.
 */
using System.Linq;
using BeldaRel;
using InteractionSystem.Actions;
using InteractionSystem.Triggers;
using Item;
using UnityEngine;
using Xml;
using Xunit;

public class J24_DialogueTests : EngineTest
{
    // The logged-in game with its UI root, as the room loading creates it.
    public static void LoginWithUI()
    {
        GameBoot.Login();
        // The UI root is created by a coroutine running on GameCore. The wait needs both the panel
        // manager and the user items, since the banter uses both.
        GameCore.Instance.StartCoroutine(UIGamePanelManager.InstantiateUICoroutine(true));
        GameBoot.RunUntil(() => UIGamePanelManager.Instance != null && ItemManager.Instance.IsUserItemsReady);
    }

    [Fact]
    public void J24_BanterShowsLineAndChoicesAndAChoiceGivesItsItem()
    {
        LoginWithUI();
        var graph = new ExecutionGraph();
        graph.FromXML(@"<beldarel name='Trade' key='DLG_Trade'>
            <node id='0' type='Start'><out nodeId='1'/></node>
            <node id='1' type='Dialogue'><text>Need anything?</text>
              <choice nodeId='5'>No</choice><choice nodeId='5'>Later</choice><choice nodeId='2'>Cogs!</choice></node>
            <node id='2' type='GiveItem' item='ITM_Cog' amount='3'><out nodeId='3'/></node>
            <node id='3' type='Dialogue'><text>There you go.</text><out nodeId='5'/></node>
            <node id='5' type='End'/></beldarel>".convert());

        UIBanterPanel banter = UIGamePanelManager.Instance.BeginBanter(graph, null, UIDialog.DialogType.Background);
        UIDialog dialog = banter.dialogUI;
        Assert.Equal("Need anything?", dialog.phrase.Label.text);
        UIChoice[] choices = dialog.choices.Choices.ToArray();
        Assert.Equal(new[] { "No", "Later", "Cogs!" }, choices.Select(c => c.label.text));
        Assert.All(choices, c => Assert.True(c.gameObject.activeSelf));

        int cogs = ItemManager.Instance.GetUserItem("ITM_Cog").Count;
        EngineStandIn.Run(1f);
        UICamera.Notify(choices[2].gameObject, "OnClick", null);
        // The count is read straight after the click with no wait, so the give must happen within
        // the click.
        Assert.Equal(cogs + 3, ItemManager.Instance.GetUserItem("ITM_Cog").Count);
    }

    [Fact]
    public void J24_ADialogueShotShowsTheDialogPanelAndATapEndsIt()
    {
        InteractionTest.EnterRoom();
        Transform shot = new GameObject("Shot").transform;
        shot.position = new Vector3(10, 5, 10);
        var press = InteractionTest.AddTrigger<TriggerGUIPress>();
        press.IsDown = true;
#pragma warning disable 612
        var begin = press.gameObject.AddComponent<ActionBeginDialog>();
#pragma warning restore 612
        // The camera switch takes 0.5 s, so it is done by the one-second run below.
        begin.CamSettings = new CutsceneCameraSettings { PositionTarget = shot, TimeToSwitch = 0.5f };
        begin.TextOverride = "Mind the gears.";

        UICamera.Notify(press.gameObject, "OnPress", true);
        UIDialogPanel panel = null;
        GameBoot.RunUntil(() => (panel = UIGamePanelManager.Instance.GetPanel<UIDialogPanel>(true)) != null, 5f);
        UIDialog dialog = panel.GetComponentInChildren<UIDialog>();
        // The text is compared after Trim, so whitespace around the override does not fail the
        // check.
        Assert.Equal("Mind the gears.", dialog.phrase.Label.text.Trim());
        EngineStandIn.Run(1f);
        Assert.True(Vector3.Distance(shot.position, ExplorableRoomLogic.instance.playerCamera.transform.position) < 0.01f);

        UICamera.Notify(dialog.fullscreenCollider.gameObject, "OnClick", null);
        // Ending needs both the panel's Finished flag and the panel gone from the manager.
        GameBoot.RunUntil(() => panel.Finished && UIGamePanelManager.Instance.GetPanel<UIDialogPanel>(true) == null, 5f);
    }
}
