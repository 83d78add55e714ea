/*
 * Drives the workshop mission board through server handlers registered with OnExtension. Four side
 * quests come back, but only three board widgets fill. A claimed quest is fetched with GET_QUEST
 * and accepted, and its HUD icon's detail panel then abandons it after a confirmation. SideQuest
 * builds each quest's server object; its definition carries an RP reward, an item reward and an
 * event condition.
 */
using System.Linq;
using QuestSystem;
using Sfs2X.Entities.Data;
using Xunit;

public class J23_SideQuestBoardTests : EngineTest
{
    /// <summary>
    /// NAME is "Job " + key, which the widget titles are compared against. Every quest made here
    /// gets the same 25 RP and 2 cogs.
    /// </summary>
    static SFSObject SideQuest(string key)
    {
        var quest = new SFSObject();
        quest.PutUtfString("KEY", key);
        quest.PutUtfString("TYPE", "SIDE");
        quest.PutUtfString("NAME", "Job " + key);
        quest.PutUtfString("DEFINITION", "<defn><init>Help with " + key + "</init><package><item itemKey='CUR_RP' amount='25'/><item itemKey='ITM_Cog' amount='2'/></package>"
            + "<cond key='c' type='QuestSystem.EventCondition' event='ItemCrafted'><text>Craft a lantern</text></cond></defn>");
        return quest;
    }

    [Fact]
    public void J23_BoardFillsThreeSlotsClaimStartsAQuestAndAbandonDropsIt()
    {
        RoomHost.EnterDefaultRoom();
        GameServerStandIn.OnExtension("GET_MISSION_BOARD_SIDE_QUESTS", (p, u) =>
        {
            var a = new SFSObject(); a.PutUtfString("RESULT_CODE", "OK"); a.PutInt("REMAINING", 2);
            var quests = new SFSArray();
            foreach (string key in new[] { "SQ_A", "SQ_B", "SQ_C", "SQ_D" }) quests.AddSFSObject(SideQuest(key));
            a.PutSFSArray("QUESTS", quests); return a;
        });
        GameServerStandIn.OnExtension("GET_QUEST", (p, u) =>
        {
            // Answers with a quest built from the QUEST_KEY the client sends, so accepting SQ_B
            // returns SQ_B.
            var a = new SFSObject(); a.PutUtfString("RESULT_CODE", "OK"); a.PutSFSObject("QUEST", SideQuest(p.GetUtfString("QUEST_KEY"))); return a;
        });
        GameServerStandIn.OnExtension("ABANDON_QUEST", (p, u) => { var a = new SFSObject(); a.PutUtfString("RESULT_CODE", "OK"); return a; });

        // the workshop's mission board, clicked
        UICamera.Notify(UnityEngine.GameObject.Find("Level/MissionBoard"), "OnClick", null);
        var board = UnityEngine.Object.FindObjectOfType<UIMissionBoardPanel>();
        // Four quests come back, and the wait ends only when exactly three widgets exist.
        GameBoot.RunUntil(() => board.GetComponentsInChildren<UIBoardWidget>().Length == 3);
        UIBoardWidget[] widgets = board.GetComponentsInChildren<UIBoardWidget>();
        // The widgets follow the server's order, so SQ_D is the one left out.
        Assert.Equal(new[] { "Job SQ_A", "Job SQ_B", "Job SQ_C" }, widgets.Select(w => w.QuestTitleLabel.text));

        // widgets[1] is SQ_B.
        UICamera.Notify(widgets[1].gameObject, "OnClick", null);
        var detail = board.GetComponentInChildren<UIBoardDetailPanel>();
        // The CUR_RP package item shows as the RP amount "25". Only one item reward is active, the
        // cog, so the RP is not listed among the items.
        Assert.Equal("25", detail.rewardManager.rpReward.amountLabel.text);
        Assert.Equal("ITM_Cog", detail.rewardManager.itemRewards.Single(i => i.gameObject.activeSelf).UserItem.ItemKey);
        UICamera.Notify(detail.acceptButton, "OnClick", null);
        GameBoot.RunUntil(() => QuestManager.Instance.FindAcceptedQuest("SQ_B") != null);
        Quest claimed = QuestManager.Instance.FindAcceptedQuest("SQ_B");
        Assert.Equal(QuestType.SIDE, claimed.QuestType);

        // Its HUD quest icon opens its detail panel, which abandons it after the confirmation.
        UICamera.Notify(UnityEngine.GameObject.Find("Level/MissionBoard"), "OnClick", null); // the board toggles shut
        UIQuestIconController icon = null;
        // FirstOrDefault picks the icon bound to this exact Quest object; the wait allows 5
        // seconds for it to appear.
        GameBoot.RunUntil(() => (icon = UIGamePanelManager.Instance.TheHUD.UIQuestIcons.QuestIcons.FirstOrDefault(i => i.Quest == claimed)) != null, 5f);
        UICamera.Notify(icon.gameObject, "OnClick", null);
        var details = UIGamePanelManager.Instance.GetPanel<UISideQuestPanel>();
        Assert.Equal("ITM_Cog", details.rewardsManager.itemRewards.Single(i => i.gameObject.activeSelf).UserItem.ItemKey);
        UICamera.Notify(details.AbandonQuestButton, "OnClick", null);
        // The abandon takes effect only through the confirmation panel's Confirm child.
        UICamera.Notify(UIGamePanelManager.Instance.GetPanel<GenericConfirmationPanel>().transform.Find("Confirm").gameObject, "OnClick", null);
        GameBoot.RunUntil(() => QuestManager.Instance.FindAcceptedQuest("SQ_B") == null);
        // ExtensionRequests records each request sent, so this checks that the abandon carried
        // SQ_B's key.
        Assert.Contains(GameServerStandIn.ExtensionRequests, r => r.Cmd == "ABANDON_QUEST" && r.Params.GetUtfString("QUEST_KEY") == "SQ_B");
        // Besides leaving the accepted list, the quest object itself must no longer be accepted.
        Assert.False(claimed.IsAccepted);
    }
}
