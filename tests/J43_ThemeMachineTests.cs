/*
 * Plays chapter one's theme machine. A choice is pressed and dropped on the question slot, the
 * machine moves to its end and the next activity tile appears. Claiming the end's reward pays out
 * twice, saves the machine as complete and shows the completion panel. The test then closes the
 * machine, opens and closes the action learning tile, and checks that the learning machine shows
 * its tools again.
 */
using System.Linq;
using ResistanceAcademy;
using UnityEngine;
using Xunit;

public class J43_ThemeMachineTests : EngineTest
{
    [Fact]
    public void J43_Choice_dropped_on_the_slot_leads_to_the_end_whose_reward_completes_the_machine()
    {
        var machine = Academy.OpenChapter();
        Academy.Open(machine, ActivityType.ThemeMachine);
        var tm = UIGamePanelManager.Instance.GetPanel<ThemeMachineController>();
        // A single reward counter appearing marks the machine as built.
        GameBoot.RunUntil(() => tm.GetComponentsInChildren<ThemeMachineRewardCounterController>().Length == 1);
        int aether = Academy.Aether;

        var choice = tm.GetComponentsInChildren<ThemeMachineChoiceController>().First(c => c.GetChoicetext() == "The one who spreads the word");
        UICamera.Notify(choice.gameObject, "OnPress", true);
        // The drop carries no object, so the result depends on the choice pressed just before it.
        UICamera.Notify(tm.GetComponentsInChildren<ThemeMachineQuestionController>().Single().gameObject, "OnDrop", null);
        GameBoot.RunUntil(() => Academy.Tiles(machine).Length == 5); // the machine's end unlocks the next activity

        // Once the choice is taken, the end is the last question controller in the hierarchy.
        var end = tm.GetComponentsInChildren<ThemeMachineQuestionController>().Last();
        Assert.Equal("The seed is the word of God.", end.transform.Find("Text").GetComponent<UILabel>().text);
        UICamera.Notify(end.transform.Find("Reward/Claim").gameObject, "OnClick", null);

        Assert.Equal(aether + 25 + 30, Academy.Aether); // the end's reward, then the activity's
        Assert.True(Academy.Saved().GetBool("isComplete"));
        // The details record the claimed end reward by its id.
        Assert.Contains("<RewardClaimed Id=\"1\" />", Academy.Saved().GetUtfString("details"));
        Assert.NotNull(UIGamePanelManager.Instance.GetPanel<ActivityCompletePanel>());

        // Closed, the machine lets the next tile open: the action learning centre, which its own button closes.
        UICamera.Notify(tm.transform.Find("CloseButton").gameObject, "OnClick", null);
        // One frame lets the machine close before the next tile is clicked.
        EngineStandIn.Tick(GameBoot.Frame);
        Academy.Open(machine, ActivityType.ActionLearning);
        var actionLearning = UIGamePanelManager.Instance.GetPanel<ActionLearningPanel>();
        UICamera.Notify(actionLearning.transform.Find("CloseButton").gameObject, "OnClick", null);
        EngineStandIn.Tick(GameBoot.Frame);
        Assert.Null(UIGamePanelManager.Instance.GetPanel<ActionLearningPanel>());
        Assert.True(machine.toolsContainer.gameObject.activeSelf); // the machine shows its tools again
    }
}
