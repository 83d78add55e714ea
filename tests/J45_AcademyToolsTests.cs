/*
 * Opens the bible tool from the learning machine, checks its first chapter and checks that the
 * next button turns to another chapter. It then fills chapter one's comparison engine one picket
 * at a time. Each epoch reports the share of its pickets answered correctly, along with a ripple
 * level. With all three answers in, every epoch is full, the engine is saved as complete and the
 * completion panel shows the RP earned.
 */
using System.Linq;
using ResistanceAcademy;
using UnityEngine;
using Xunit;

public class J45_AcademyToolsTests : EngineTest
{
    [Fact]
    public void J45_Bible_pages_turn_and_the_filled_epochs_complete_the_activity()
    {
        var machine = Academy.OpenChapter();
        // The tool is picked out by its icon's sprite name.
        var bibleTool = machine.toolsContainer.GetComponentsInChildren<LearningMachineToolController>().First(t => t.icon.spriteName == "UI_LM_SideIconBible");
        UICamera.Notify(bibleTool.gameObject, "OnClick", null);
        var bible = UIGamePanelManager.Instance.GetPanel<BibleWindowController>();
        var text = bible.transform.Find("Page/ScrollView/Text").GetComponent<UILabel>();
        Assert.Equal("MATTHEW CHAPTER 13", bible.transform.Find("Page/Chapter").GetComponent<UILabel>().text);
        Assert.StartsWith("3 And he spake many things", text.text);
        UICamera.Notify(bible.transform.Find("NextButton").gameObject, "OnClick", null);
        // One frame lets the page redraw.
        EngineStandIn.Tick(GameBoot.Frame);
        Assert.Equal("MATTHEW CHAPTER 22", bible.transform.Find("Page/Chapter").GetComponent<UILabel>().text);
        UICamera.Notify(bible.transform.Find("CloseButton").gameObject, "OnClick", null);

        Academy.Open(machine, ActivityType.ComparisonEngine);
        var panel = machine.ComparisonEnginePanel;
        GameBoot.RunUntil(() => panel.CurrentEngine != null && panel.CurrentEngine.UserData != null);
        EngineStandIn.Tick(GameBoot.Frame);
        var epochs = panel.CurrentEngine.GetComponentsInChildren<EpochController>();
        Academy.DragAnswer("Eaten by the birds", panel.CurrentEngine.Pickets[1]);
        Academy.DragAnswer("Scorched by the sun", panel.CurrentEngine.Pickets[2]);
        // With two pickets filled, the epoch at index 1 counts half of its pickets as correct.
        Assert.Equal(0.5f, epochs[1].percentPicketsCorrect);
        Academy.DragAnswer("A hundred times more", panel.CurrentEngine.Pickets[3]);

        Assert.All(epochs, e => Assert.Equal(1f, e.percentPicketsCorrect));
        Assert.All(epochs, e => Assert.Equal(1f, e.GetComponentInChildren<RippleShader>().level));
        Assert.True(Academy.Saved().GetBool("isComplete"));
        Assert.Contains("<item Reference=\"3\" Position=\"3\" />", Academy.Saved().GetUtfString("details")); // the last answer is in the completion save
        var complete = UIGamePanelManager.Instance.GetPanel<ActivityCompletePanel>();
        // The label's text ends with a space after the amount.
        Assert.Equal("40 ", complete.transform.Find("RP").GetComponent<UILabel>().text);
    }
}
