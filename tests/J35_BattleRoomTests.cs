/*
 * Drives the battle room against an automaton. BattleHost plays the server's side by writing the
 * room and user variables the client reads, and StartBattle takes the player from the workshop
 * into a battle whose first round waits for a move. The tests then win a round with a wrench and a
 * spinner pick, run away back to the workshop, and show another player's lines in the battle chat.
 */
using System.Collections.Generic;
using System.Linq;
using Battle;
using Sfs2X.Entities.Data;
using Transition;
using UnityEngine;
using Xunit;

// The battle server's part (its BattleRoomExtension is not rebuilt): the state it keeps in the battle room's variables.
public static class BattleHost
{
    public const string Room = "BTL_Workshop";
    /// <summary>
    /// The player's user variable and tester_status both use id 1, the automaton's npc entry uses
    /// 2, and the sent move must target 2.
    /// </summary>
    public const int MyId = 1, NpcId = 2;

    /// <summary>
    /// Puts each value by its runtime type, and the order of the checks matters: an int matches
    /// first, so 3 goes in as an int, while 150f goes in as a float. Any other non-null value is
    /// cast to ISFSObject, and that cast throws if the value is of some other type.
    /// </summary>
    public static ISFSObject Obj(params (string key, object value)[] entries)
    {
        var o = new SFSObject();
        foreach (var (key, value) in entries)
        {
            if (value is int i) o.PutInt(key, i);
            else if (value is float f) o.PutFloat(key, f);
            else if (value is bool b) o.PutBool(key, b);
            else if (value is string s) o.PutUtfString(key, s);
            else if (value is ISFSArray a) o.PutSFSArray(key, a);
            else o.PutSFSObject(key, (ISFSObject)value);
        }
        return o;
    }

    public static ISFSArray Arr(params ISFSObject[] items)
    {
        var a = new SFSArray();
        foreach (var item in items) a.AddSFSObject(item);
        return a;
    }

    /// <summary>
    /// Builds a round record that ends 30 seconds after the game's current time. The tests pass
    /// winState 0 while the round runs and 1 once the battle is won.
    /// </summary>
    public static ISFSObject Round(int roundId, int winState) =>
        Obj(("roundId", roundId), ("winState", winState), ("roundEndTime", GameCore.Instance.CurrentTime.AddSeconds(30).ToString("yyyy-MM-dd HH:mm:ss")));

    /// <summary>
    /// Builds the automaton with the given health out of 20 and a behaviour of two moves. Only Slam
    /// carries damage info, and that info names Blunt. actSefs is an empty array when no effects
    /// are given.
    /// </summary>
    public static ISFSObject Npc(int hp, ISFSArray sefs = null) =>
        Obj(("id", NpcId), ("npcKey", "NPC_Automaton"), ("name", "Automaton"), ("isAlly", false), ("curHp", hp), ("maxHp", 20),
            ("behaviour", "<behaviour><m typ=\"ran\" key=\"MV_Punch\"><nam>Punch</nam><a typ=\"0\" rat=\"1\"/></m>"
                + "<m typ=\"ran\" key=\"MV_Slam\"><nam>Slam</nam><a typ=\"0\" rat=\"1\"><info><thds><thd tar=\"Other:Primary\" dam=\"4:6:Blunt\"/></thds></info></a></m></behaviour>"), ("actSefs", sefs ?? new SFSArray()));

    public static void SetRoom(params (string name, object value)[] vars) =>
        GameServerStandIn.SetRoomVariables(Room, vars.ToDictionary(v => v.name, v => v.value));

    // From the Workshop: into its battle room against an automaton, until the first round waits for a move.
    public static GameCore StartBattle()
    {
        GameCore core = RoomHost.EnterDefaultRoom();
        var mob = new MobData("Automaton", "MOB_Automaton_1", "MOB_Automaton", "NML_Workshop", null, null, null);
        TransitionManager.GoToBattleRoom(new BattleRoomTransitionData(Room, mob, true),
            new ExplorableRoomTransitionData("NML_Workshop", "defaultSpawn", false, true));
        // The room has to exist before its variables or the user's can be written.
        GameBoot.RunUntil(() => GameServerStandIn.GetRoom(Room) != null);
        GameServerStandIn.SetUserVariables("tester", new Dictionary<string, object> { { "combatantId", MyId }, { "level", 3 }, { "profession", 3 } }); // a level 3 medic
        SetRoom(("roundState", Round(1, 0)), ("npcs", Arr(Npc(20))), ("tester_status", Obj(("id", MyId), ("curHp", 100), ("maxHp", 100))));
        GameBoot.RunUntil(() => !TransitionManager.IsTransitioning && Object.FindObjectOfType<BattleRoomLogic>() != null && BattleRoomLogic.Instance.IsReady, 60f);
        EngineStandIn.Run(1.5f); // the round starts
        return core;
    }

    public static CombatantViewController Combatant(int id) => Object.FindObjectsOfType<CombatantViewController>().Single(c => c.Id == id);
}

public class J35_BattleRoomTests : EngineTest
{
    [Fact]
    public void J35_ARoundWithASpinnerPickWinsTheBattle()
    {
        GameCore core = BattleHost.StartBattle();
        ISFSObject sent = null;
        // The handler is registered before the move is made, so it catches the BATTLE_SELECT_MOVE
        // request, keeps the sent move and answers OK.
        GameServerStandIn.OnExtension("BATTLE_SELECT_MOVE", (p, u) =>
        {
            sent = p.GetSFSObject("move");
            // The server resolves the move: 20 damage to the automaton, then ends the round with the battle won.
            var move = BattleHost.Obj(("id", BattleHost.Obj(("src", BattleHost.MyId), ("tar", BattleHost.NpcId), ("rnd", 1))),
                ("hits", BattleHost.Arr(BattleHost.Obj(("hit", 0), ("recs", BattleHost.Arr(BattleHost.Obj(("id", BattleHost.NpcId), ("dam", "20"))))))));
            // The resolved move is stored in the player's status, and tester_action names it.
            BattleHost.SetRoom(("tester_status", BattleHost.Obj(("id", BattleHost.MyId), ("curHp", 100), ("maxHp", 100), ("move", move))), ("tester_action", "move"));
            return BattleHost.Obj(("RESULT_CODE", "OK"));
        });

        var automaton = BattleHost.Combatant(BattleHost.NpcId);
        var wrench = Object.FindObjectsOfType<UIInventoryBarItem>().Single(b => b.UIUserItem.UserItem != null && b.UIUserItem.UserItem.ItemKey == "WPN_Wrench");
        UICamera.Notify(wrench.gameObject, "OnPress", true); // the wrench picked off the battle bar and dropped on the automaton
        UICamera.Notify(wrench.gameObject, "OnPress", false);
        UICamera.Notify(automaton.gameObject, "OnDrop", wrench.gameObject);
        EngineStandIn.Run(0.5f);
        Input.SetMouseButton(0, true); // the click on the spinner (all normal wedge)
        EngineStandIn.Tick(0.05f);
        Input.SetMouseButton(0, false);
        GameBoot.RunUntil(() => sent != null);
        // The four fields are joined so that one assertion checks them all: move MV_Whack, action
        // type N, the wrench, and target 2.
        Assert.Equal("MV_Whack:N:WPN_Wrench:2", sent.GetUtfString("moveKey") + ":" + sent.GetUtfString("actionType") + ":" + sent.GetUtfString("weaponKey") + ":" + sent.GetInt("tarId"));

        GameBoot.RunUntil(() => !automaton.IsAlive);
        // Once the 20 damage has killed the automaton, the round is written as won, with the
        // automaton at 0 health and the end update type, and then the win panel is awaited.
        BattleHost.SetRoom(("roundState", BattleHost.Round(1, 1)), ("npcs", BattleHost.Arr(BattleHost.Npc(0))), ("difficulty", 0),
            ("stars", BattleHost.Arr(BattleHost.Obj(("id", BattleHost.MyId), ("rating", 150f)))), ("updateType", "end"));
        GameBoot.RunUntil(() => Object.FindObjectOfType<UIBattleWinPanel>() != null);
    }

    [Fact]
    public void J35_RunningAwayLeavesForTheWorkshop()
    {
        GameCore core = BattleHost.StartBattle();
        var run = Object.FindObjectOfType<UIBattlePanel>().transform.Find("Run").gameObject;
        UICamera.Notify(run, "OnClick", null);
        GameBoot.RunUntil(() => core.SmartFox.LastJoinedRoom.Name == "NML_Workshop" && !TransitionManager.IsTransitioning, 60f);
        Assert.Null(Object.FindObjectOfType<BattleRoomLogic>());
        Assert.NotNull(ExplorableRoomLogic.instance);
    }

    [Fact]
    public void J35_AnotherPlayersLinesAndEmotesShowInTheBattleChat()
    {
        // The player's name is set before the battle starts, so the emote that names Tess is aimed
        // at the player.
        GameServerStandIn.LoginVariables["charName"] = "Tess";
        BattleHost.StartBattle();
        GameServerStandIn.AddUser("ann", BattleHost.Room, new Dictionary<string, object> { { "charName", "Ann" }, { "avatar", RoomHost.Avatar } });

        // Ann talks, then waves at the player: one remote player stands for her, and the wave is shown as at the player.
        GameServerStandIn.Say("ann", "TLK:Hold on!");
        GameServerStandIn.Say("ann", "EMO:wave /Ann/ /Tess/");
        GameBoot.RunUntil(() => UIChatBox.instance.textBox.text.Contains("Ann waves at you."), 5f);
        Assert.Contains("Ann exclaims \"Hold on!\"", UIChatBox.instance.textBox.text);
        Assert.Single(Object.FindObjectsOfType<RemotePlayer>());
    }
}
