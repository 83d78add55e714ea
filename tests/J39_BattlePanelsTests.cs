/*
 * Checks the two battle-end panels. The win test answers the loot-table request with two reward
 * items and two other items, fills the win panel from that answer and taps through it. The earned
 * spinners spin, the first tap stops them on the rewards and the second tap closes the panel. The
 * lose test sends a round end with the player at zero health and waits for the lose panel. It then
 * taps the panel and waits until the client has joined the workshop room and no transition is
 * running.
 */
using System.Linq;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

public class J39_BattlePanelsTests : EngineTest
{
    /// <summary>
    /// Packs (key, quantity) pairs into the SFS array shape the loot answer uses: one object per
    /// pair, holding ITEM_KEY and QUANTITY. Order is kept, and a call with no pairs gives an empty
    /// array.
    /// </summary>
    static ISFSArray Items(params (string key, int quantity)[] items)
    {
        var array = new SFSArray();
        foreach (var (key, quantity) in items)
        {
            var item = new SFSObject();
            item.PutUtfString("ITEM_KEY", key);
            item.PutInt("QUANTITY", quantity);
            array.AddSFSObject(item);
        }
        return array;
    }

    [Fact]
    public void J39_WinPanelSpinsTheServersLootOntoTheWheel()
    {
        GameCore core = GameBoot.Login();
        core.StartCoroutine(UIGamePanelManager.InstantiateUICoroutine(false));
        GameBoot.RunUntil(() => UIGamePanelManager.Instance != null);
        GameServerStandIn.OnExtension("GET_LOOT_TABLE_REWARDS", (p, u) =>
        {
            var answer = new SFSObject();
            answer.PutUtfString("RESULT_CODE", "OK");
            answer.PutSFSArray("rewards", Items(("ITM_Sword", 1), ("ITM_Cog", 3)));
            answer.PutSFSArray("others", Items(("ITM_Gear", 2), ("ITM_Bolt", 5)));
            return answer;
        });

        // As ShowingWinBattleState shows the panel and fills it with the loot table's answer for 2 stars.
        var panel = UIGamePanelManager.Instance.Show<UIBattleWinPanel>(true);
        // The callback passes the request's reward and other lists straight to Populate, along
        // with a star count of 2 that matches the 2 sent in the request.
        TAExtensionRequestUtility.GetLootTableRewards(core.SmartFox, r => panel.Populate(0.7f, 2, r.rewardItemKeys, r.rewardQuantities, r.otherItemKeys, r.otherItemQuantities), "LT_Test", 2);
        EngineStandIn.Run(5.5f); // points fill, doors open, the two earned spinners spin
        // With 2 stars only the first two spinners are on, and the third stays off.
        Assert.True(panel.spinners[0].On && panel.spinners[1].On && !panel.spinners[2].On);

        var background = panel.transform.Find("Background").gameObject;
        UICamera.Notify(background, "OnClick", null); // the tap stops the spinners on the rewards
        EngineStandIn.Run(3f);
        var won = panel.lootSections.Where(s => s.ActivatedAsReward).Select(s => s.itemIcon.mainTexture.name + ":" + s.quantityLabel.text).OrderBy(n => n);
        // Labels are sorted before the comparison, so the order in which sections fill does not
        // matter. The sword's quantity label is empty, while the cog's reads x3.
        Assert.Equal(new[] { "ITM_Cog:x3", "ITM_Sword:" }, won);
        // The bolt comes from the others list and is not among the won items; it is expected to be
        // drawn grey.
        Assert.Equal(Color.gray, panel.lootSections.Single(s => s.itemIcon.mainTexture != null && s.itemIcon.mainTexture.name == "ITM_Bolt").itemIcon.color);

        UICamera.Notify(background, "OnClick", null); // the next tap drops the loot and hides the panel
        EngineStandIn.Run(2f);
        Assert.True(panel == null || !panel.gameObject.activeInHierarchy);
    }

    [Fact]
    public void J39_LosePanelShowsWhenTheRoundIsLostAndATapLeaves()
    {
        GameCore core = BattleHost.StartBattle();
        BattleHost.SetRoom(("roundState", BattleHost.Round(1, 2)), ("tester_status", BattleHost.Obj(("id", BattleHost.MyId), ("curHp", 0), ("maxHp", 100))), ("updateType", "end"));
        GameBoot.RunUntil(() => Object.FindObjectOfType<UIBattleLosePanel>() != null);

        UICamera.Notify(Object.FindObjectOfType<UIBattleLosePanel>().transform.Find("Background").gameObject, "OnClick", null);
        // The 60-second limit covers the room change back to the workshop.
        GameBoot.RunUntil(() => core.SmartFox.LastJoinedRoom.Name == "NML_Workshop" && !Transition.TransitionManager.IsTransitioning, 60f);
    }
}
