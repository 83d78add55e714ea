/*
 * Provides the steps that bring a player to chapter one of the academy's learning machine, and
 * checks that completing an activity pays out, is saved and unlocks the next tile. OpenChapter
 * goes from the default room through the radio's Use button to the bridge room, opens the machine
 * and drops the chapter key on it. It returns once four activity tiles exist. Tiles, Open and
 * DragAnswer then drive the machine's UI, while Saved and Aether read back what the server
 * received and the player's currency.
 */
using System.Linq;
using Item;
using ResistanceAcademy;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

// Chapter one of the Resistance Academy in the learning machine, as a player reaches it (shared by J41-J45).
public static class Academy
{
    // Uses the Zeppelin radio from the inventory bar (a right click, then Use), clicks the learning machine on the
    // bridge it goes to and drops chapter one's key from the inventory bar into it.
    public static LearningMachineController OpenChapter()
    {
        var core = RoomHost.EnterDefaultRoom();
        // Finds the bar slot that holds the radio; First throws if the radio is not in the
        // inventory, which fails the test early.
        var radio = Object.FindObjectsOfType<UIInventoryBarItem>().First(i => i.UIUserItem.UserItem != null && i.UIUserItem.UserItem.ItemKey == "ITM_ZepplinRadio");
        // A fresh touch with ID -2 marks the press as a right-button press, which opens the
        // description panel. Both values are reset afterwards so that later notifications are not
        // read the same way.
        UICamera.currentTouch = new UICamera.MouseOrTouch();
        UICamera.currentTouchID = -2;
        UICamera.Notify(radio.gameObject, "OnPress", true);
        UICamera.currentTouch = null;
        UICamera.currentTouchID = -1;
        UICamera.Notify(Object.FindObjectOfType<UIItemDescriptionPanel>().UseButton, "OnClick", null);
        // Waits until the bridge room is loaded, ready and out of its transition before anything
        // in it is clicked; 60 seconds allows for the room load.
        GameBoot.RunUntil(() => core.CurrentRoomObject != null && core.CurrentRoomObject.RoomKey == "RA_Bridge" && core.CurrentRoomObject.IsReady && !Transition.TransitionManager.IsTransitioning, 60f);
        UICamera.Notify(GameObject.Find("Level/LearningMachine"), "OnClick", null);
        var machine = UIGamePanelManager.Instance.GetPanel<LearningMachineController>();
        // One frame lets the machine panel set up before the key is dragged onto it.
        EngineStandIn.Tick(GameBoot.Frame);
        var key = Object.FindObjectsOfType<UIInventoryBarItem>().First(i => i.UIUserItem.UserItem != null && i.UIUserItem.UserItem.ItemKey == "KEY_RA_NML_CH01");
        UICamera.Notify(key.gameObject, "OnPress", true);
        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height * 4f); // dragged up, off the bar
        UICamera.Notify(key.gameObject, "OnDrag", new Vector2(0f, 300f));
        // The drop is sent to the key slot with the dragged item passed as its argument.
        UICamera.Notify(machine.keyController.gameObject, "OnDrop", key.gameObject);
        // Four tiles mark the chapter as loaded, so the machine returned is ready for Open.
        GameBoot.RunUntil(() => Tiles(machine).Length == 4);
        return machine;
    }

    public static LearningMachineEngineActivityController[] Tiles(LearningMachineController machine)
    {
        // Passing true includes inactive tiles, so the count also covers tiles that are hidden.
        return machine.activityContainer.GetComponentsInChildren<LearningMachineEngineActivityController>(true);
    }

    public static void Open(LearningMachineController machine, ActivityType type)
    {
        // Clicks the first tile of the given type and gives it a frame to open its panel; First
        // throws if no tile has that type.
        UICamera.Notify(Tiles(machine).First(t => t.Activity.ActivityDefinition.ActivityType == type).gameObject, "OnClick", null);
        EngineStandIn.Tick(GameBoot.Frame);
    }

    // The user activity of the last UPDATE_RA_USER_ACTIVITY the server got.
    public static ISFSObject Saved()
    {
        var saves = GameServerStandIn.ExtensionRequests.Where(r => r.Cmd == "UPDATE_RA_USER_ACTIVITY").ToList();
        // Returns null when nothing has been saved yet, which callers use as a wait condition.
        return saves.Count == 0 ? null : saves.Last().Params.GetSFSObject("userActivity");
    }

    /// <summary>
    /// Read fresh on each access, so tests copy the value before acting and compare against it
    /// afterwards.
    /// </summary>
    public static int Aether { get { return ItemManager.Instance.GetUserItem(ItemManager.AETHER_KEY).Count; } }

    // An answer dragged up off the conveyor belt and released over a picket.
    public static void DragAnswer(string text, PicketHandler picket)
    {
        var answer = Object.FindObjectsOfType<AnswerNodeController>().First(a => a.ReturnDetails() == text);
        // The touch carries an upward total delta of 80 before the drag starts, matching the
        // direction in which the answer is pulled off the belt.
        UICamera.currentTouch = new UICamera.MouseOrTouch { totalDelta = new Vector2(0f, 80f) };
        UICamera.Notify(answer.gameObject, "OnDragStart", null);
        UICamera.Notify(answer.gameObject, "OnDrag", null);
        var collider = picket.GetComponent<Collider>();
        RaycastHit hit;
        // Casts a ray at the picket's collider from 10 units in front of it, which gives a real
        // hit on the picket. Storing that hit as UICamera's last hit makes the drag end land on
        // the picket.
        collider.Raycast(new Ray(collider.transform.position + Vector3.back * 10f, Vector3.forward), out hit, 100f);
        UICamera.lastHit = hit;
        UICamera.Notify(answer.gameObject, "OnDragEnd", null);
        UICamera.currentTouch = null;
    }
}

public class J41_LearningMachineTests : EngineTest
{
    [Fact]
    public void J41_Key_loads_the_chapter_and_a_completed_activity_is_rewarded_saved_and_unlocks_the_next()
    {
        var machine = Academy.OpenChapter();
        Assert.Equal("THE PARABLE OF THE SOWER", machine.headerController.titleLabel.text);
        // Both totals are taken before the activity so that the rewards, 20 aether and 50 RP, can
        // be checked as differences.
        int aether = Academy.Aether, rp = ItemManager.Instance.RP.Count;

        Academy.Open(machine, ActivityType.FictionEngine);
        Assert.NotNull(UIGamePanelManager.Instance.GetPanel<FictionEnginePanel>());
        machine.CompleteCurrentActivity(); // as an activity's engine does when it is solved
        EngineStandIn.Tick(GameBoot.Frame);

        Assert.Equal(aether + 20, Academy.Aether);
        Assert.Equal(rp + 50, ItemManager.Instance.RP.Count);
        // The save sent to the server names the finished activity and flags it as complete.
        Assert.Equal("RA_NML_CH01_FF", Academy.Saved().GetUtfString("key"));
        Assert.True(Academy.Saved().GetBool("isComplete"));
        Assert.True(Academy.Tiles(machine).First(t => t.Activity.ActivityDefinition.Key == "RA_NML_CH01_FF").completedIcon.activeSelf);

        var complete = UIGamePanelManager.Instance.GetPanel<ActivityCompletePanel>();
        EngineStandIn.Run(2.5f); // its close button takes clicks after a moment
        UICamera.Notify(complete.transform.Find("CloseButton").gameObject, "OnClick", null);
        // Closing the completion panel is what adds the fifth tile, the chapter's workbook.
        GameBoot.RunUntil(() => Academy.Tiles(machine).Length == 5);
        Assert.Equal("RA_NML_CH01_WB", Academy.Tiles(machine).Last().Activity.ActivityDefinition.Key);
        Academy.Open(machine, ActivityType.Workbook);
        // Opening the workbook tile opens its web page rather than a panel.
        Assert.Contains("http://localhost/workbook/RA_NML_CH01", EngineStandIn.OpenedUrls);
    }
}
