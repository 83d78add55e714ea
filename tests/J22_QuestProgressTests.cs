using System.Linq;
using BeldaRel;
using Item;
using QuestSystem;
using UnityEngine;
using Xunit;

public class J22_QuestProgressTests : EngineTest
{
    [Fact]
    public void J22_LoadedQuestAdvancesOnPropEventAndHandInRewardsAndMovesOn()
    {
        RoomHost.EnterDefaultRoom();
        QuestManager quests = QuestManager.Instance;
        Quest quest = quests.MainQuest;
        Assert.Equal("MQ01_Workshop", quest.QuestKey);
        Assert.Equal("MQ00_Prologue", quests.PreviousMainQuestKey);
        Assert.Equal("T1", quest.CurrentTask.key);

        // The workshop lever changes state: its quest event completes the first task.
        Object.FindObjectsOfType<Prop>().First(p => p.Path == "NML_Workshop.NML_Workshop_Lever").ChangeState("On");
        GameBoot.RunUntil(() => quest.CurrentTask != null && quest.CurrentTask.key == "T2");

        // Talking it through to its end node completes the last task.
        ExecutionGraph talk = quests.GetDialogueByKey("DLG_MQ01_Jasper");
        talk.NextInputNode(true);
        talk.NextInputNode(1);
        Assert.Null(talk.NextInputNode(0));
        GameBoot.RunUntil(() => quest.IsCompleted);

        int springs = ItemManager.Instance.GetUserItem("ITM_Spring").Count;
        Assert.True(quest.HandIn(false));
        GameBoot.RunUntil(() => quests.MainQuest != null && quests.MainQuest.QuestKey == "MQ02_BeachEngine");
        Assert.Equal(springs + 1, ItemManager.Instance.GetUserItem("ITM_Spring").Count);
        Assert.Equal("MQ01_Workshop", quests.PreviousMainQuestKey);
        var completed = UIGamePanelManager.Instance.GetPanel<UISideQuestCompletePanel>(true);
        Assert.Equal("Lights in the Workshop", completed.QuestTitleLabel.text);
        Assert.Equal("50", completed.rewardsManager.rpReward.amountLabel.text);
    }
}
