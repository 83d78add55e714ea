using System.Linq;
using BeldaRel;
using Item;
using QuestSystem;
using Sfs2X.Entities.Data;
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
        // The loaded game starts on MQ01's first task, with MQ00 as the previous main quest.
        Assert.Equal("MQ01_Workshop", quest.QuestKey);
        Assert.Equal("MQ00_Prologue", quests.PreviousMainQuestKey);
        Assert.Equal("T1", quest.CurrentTask.key);

        // The workshop lever changes state: its quest event completes the first task.
        Object.FindObjectsOfType<Prop>().First(p => p.Path == "NML_Workshop.NML_Workshop_Lever").ChangeState("On");
        GameBoot.RunUntil(() => quest.CurrentTask != null && quest.CurrentTask.key == "T2");

        // The new task's briefing rings on the communicator, and the quest's HUD icon shows it updated.
        UIHUDPanel hud = UIGamePanelManager.Instance.TheHUD;
        UIDialog briefing = hud.UICommunicator.dialogUI;
        // The dialog opens before its choices show, so the wait is for the first choice.
        GameBoot.RunUntil(() => briefing.gameObject.activeInHierarchy && briefing.choices.Choices[0].gameObject.activeSelf, 5f);
        Assert.Equal("The lights are on! Come and tell me.", briefing.phrase.Label.text);
        // Only active choice slots are counted; the unused ones stay inactive.
        Assert.Equal(new[] { "On my way.", "In a moment." }, briefing.choices.Choices.Where(c => c.gameObject.activeSelf).Select(c => c.label.text));
        UIQuestIconController icon = hud.UIQuestIcons.QuestIcons[0];
        GameBoot.RunUntil(() => icon.updatedEffects.activeSelf, 5f);
        Assert.True(icon.GetComponent<Animation>().IsPlaying("QuestIconUpdated"));
        EngineStandIn.Run(1f);
        UICamera.Notify(briefing.choices.Choices[0].gameObject, "OnClick", null);
        GameBoot.RunUntil(() => !briefing.gameObject.activeInHierarchy, 5f);

        // Talking it through to its end node completes the last task.
        ExecutionGraph talk = quests.GetDialogueByKey("DLG_MQ01_Jasper");
        // Inputs that walk the talk: true, then choice 1, then choice 0; a null result means the
        // end node is reached.
        talk.NextInputNode(true);
        talk.NextInputNode(1);
        Assert.Null(talk.NextInputNode(0));
        GameBoot.RunUntil(() => quest.IsCompleted);

        // The HUD hands the completed quest in: its RP and items are received and shown once the next main quest is set.
        int springs = ItemManager.Instance.GetUserItem("ITM_Spring").Count, rp = ItemManager.Instance.RP.Count;
        // The panel appears only once the next main quest is set, so MainQuest is already MQ02
        // here.
        GameBoot.RunUntil(() => UIGamePanelManager.Instance.GetPanel<UISideQuestCompletePanel>(true) != null);
        Assert.Equal("MQ02_BeachEngine", quests.MainQuest.QuestKey);
        Assert.Equal(springs + 1, ItemManager.Instance.GetUserItem("ITM_Spring").Count);
        Assert.Equal(rp + 50, ItemManager.Instance.RP.Count);
        Assert.Equal("MQ01_Workshop", quests.PreviousMainQuestKey);
        var completed = UIGamePanelManager.Instance.GetPanel<UISideQuestCompletePanel>(true);
        Assert.Equal("Lights in the Workshop", completed.QuestTitleLabel.text);
        // The RP label shows the same 50 as the count rise.
        Assert.Equal("50", completed.rewardsManager.rpReward.amountLabel.text);
        Assert.Equal("ITM_Spring", completed.rewardsManager.itemRewards.Single(i => i.gameObject.activeSelf).UserItem.ItemKey);
    }

    [Fact]
    public void J22_HandingInTheLastMainQuestStillShowsItsCompletion()
    {
        // The server has no main quest after this one.
        GameServerStandIn.OnExtension("GET_NEXT_MAIN_QUEST", (p, u) => { var a = new SFSObject(); a.PutUtfString("RESULT_CODE", "OK"); return a; });
        RoomHost.EnterDefaultRoom();
        Quest quest = QuestManager.Instance.MainQuest;
        Object.FindObjectsOfType<Prop>().First(p => p.Path == "NML_Workshop.NML_Workshop_Lever").ChangeState("On");
        GameBoot.RunUntil(() => quest.CurrentTask != null && quest.CurrentTask.key == "T2");
        ExecutionGraph talk = QuestManager.Instance.GetDialogueByKey("DLG_MQ01_Jasper");
        talk.NextInputNode(true);
        talk.NextInputNode(1);
        talk.NextInputNode(0);
        GameBoot.RunUntil(() => quest.IsCompleted);

        // Handed in all the same: its completion shows, and the quests are no longer waiting for a main quest.
        GameBoot.RunUntil(() => UIGamePanelManager.Instance.GetPanel<UISideQuestCompletePanel>(true) != null, 10f);
        Assert.Equal("Lights in the Workshop", UIGamePanelManager.Instance.GetPanel<UISideQuestCompletePanel>(true).QuestTitleLabel.text);
        // Even with no next main quest, the quests must stop waiting for one.
        Assert.False(QuestManager.Instance.WaitingForMainQuest);
    }

    [Fact]
    public void J22_TheBriefingAnsweredAsSoonAsItRingsDoesNotOpenAgain()
    {
        RoomHost.EnterDefaultRoom();
        Object.FindObjectsOfType<Prop>().First(p => p.Path == "NML_Workshop.NML_Workshop_Lever").ChangeState("On");

        // The player clicks the communicator the moment it rings, and answers the briefing.
        UICommunicator communicator = UIGamePanelManager.Instance.TheHUD.UICommunicator;
        // Clicked while it rings, before the briefing opens by itself.
        GameBoot.RunUntil(() => communicator.IsRinging, 5f);
        UICamera.Notify(communicator.gameObject, "OnClick", null);
        UIDialog briefing = communicator.dialogUI;
        GameBoot.RunUntil(() => briefing.gameObject.activeInHierarchy && briefing.choices.Choices[0].gameObject.activeSelf, 5f);
        EngineStandIn.Run(1f);
        UICamera.Notify(briefing.choices.Choices[0].gameObject, "OnClick", null);
        GameBoot.RunUntil(() => !briefing.gameObject.activeInHierarchy, 5f);

        // It stays answered.
        EngineStandIn.Run(2f);
        // Two seconds on, the ring must not have opened the answered briefing again.
        Assert.False(briefing.gameObject.activeInHierarchy);
    }
}
