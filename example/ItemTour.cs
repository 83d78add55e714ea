// The host's part of a tour of the items and a battle: a person's clicks and drops, and the battle server's
// answers through the server stand-in (its BattleRoomExtension is not rebuilt: the state it keeps in the battle
// room's variables and its answer to a picked move).
using System;
using System.Collections.Generic;
using System.Linq;
using Battle;
using Item;
using Sfs2X.Entities.Data;
using UnityEngine;

/// <summary>
/// Drives the inventory, crafting and battle tour by raising NGUI events on the scene's objects and
/// polling frame by frame, while the handlers registered in Prepare and the room variables set
/// through SetRoom play the battle server.
/// </summary>
static class ItemTour
{
    /// <summary>
    /// Combatant ids shared by the server answers and the room variables: MyId is also given to the
    /// user as "combatantId" in Battle, so Combatant(MyId) finds the player and Combatant(NpcId)
    /// the automaton.
    /// </summary>
    const int MyId = 1, NpcId = 2;
    /// <summary>
    /// Set in Battle once the client has left the workshop, and read by SetRoom, also from inside
    /// the BATTLE_SELECT_MOVE handler, which only fires after that point.
    /// </summary>
    static string battleRoom;

    // Before the login: what the battle server stand-in answers to the move picked in a round.
    public static void Prepare()
    {
        GameServerStandIn.OnExtension("BATTLE_SELECT_MOVE", (p, u) =>
        {
            ISFSObject picked = p.GetSFSObject("move");
            Console.WriteLine("Server: " + u.Name + " picked " + picked.GetUtfString("moveKey") + " (" + picked.GetUtfString("actionType") + ") on combatant " + picked.GetInt("tarId") + "; 20 damage");
            // The answer's move: MyId hits NpcId in round 1 with one hit of "20" damage, given as
            // a string; that equals the maxHp of 20 that Npc builds, which is the health Battle
            // later waits to see run out.
            var move = Obj(("id", Obj(("src", MyId), ("tar", NpcId), ("rnd", 1))),
                ("hits", Arr(Obj(("hit", 0), ("recs", Arr(Obj(("id", NpcId), ("dam", "20"))))))));
            // Written back into the battle room as this user's status and action rather than
            // returned, so the client sees the move through a room variable update; the reply
            // itself only carries RESULT_CODE OK.
            SetRoom((u.Name + "_status", Status(move)), (u.Name + "_action", "move"));
            return Obj(("RESULT_CODE", "OK"));
        });
        // Offers the first "stars" of the three rewards in order, e.g. stars 2 gives ITM_Cog x3
        // and ITM_Spring x1; 0 or less gives none and more than 3 gives all three; "others" is
        // always DYE_Crimson x2.
        GameServerStandIn.OnExtension("GET_LOOT_TABLE_REWARDS", (p, u) => Obj(("RESULT_CODE", "OK"),
            ("rewards", Arr(new[] { Loot("ITM_Cog", 3), Loot("ITM_Spring", 1), Loot("HAT_Tricorn", 1) }.Take(p.GetInt("stars")).ToArray())), ("others", Arr(Loot("DYE_Crimson", 2)))));
    }

    /// <summary>
    /// The order matters: Craft needs the bar items from the login, and Battle ends back in the
    /// workshop by handing over to RoomTour.MeetJasper.
    /// </summary>
    public static void Run() { Inventory(); Craft(); Battle(); }

    static void Inventory() =>
        Console.WriteLine("Inventory bar: " + string.Join(", ", UIGamePanelManager.Instance.TheHUD.UIInventory.FilteredItems.Select(i => i.defn.name + " x" + i.Count)));

    // A right click on the bar's item: the description panel it opens.
    static UIItemDescriptionPanel Describe(string key)
    {
        // GetUserItem supplies the display name; BarItem below finds the bar slot whose user item
        // has the same key.
        Console.WriteLine("Host: right-click " + ItemManager.Instance.GetUserItem(key).defn.name + " on the inventory bar");
        Host.RightClick(BarItem(key).gameObject);
        var panels = UnityEngine.Object.FindObjectsOfType<UIItemDescriptionPanel>();
        Console.WriteLine("Description panels: " + string.Join(", ", panels.Select(p => p.ItemName.text + (p.UseButton.activeSelf ? " [Use]" : ""))));
        // Single throws if no panel or more than one is open, so each earlier description panel
        // must be closed before the next Describe.
        return panels.Single();
    }

    static void Craft()
    {
        var cog = Describe("ITM_Cog");
        Console.WriteLine("Host: close it");
        UICamera.Notify(cog.transform.Find("Close").gameObject, "OnClick", null);
        // Waits for the Cog panel to go, so the next Describe finds exactly one panel.
        Until(() => UnityEngine.Object.FindObjectOfType<UIItemDescriptionPanel>() == null, 2f);
        var described = Describe("ITM_CraftingTable");
        Console.WriteLine("Host: click Use");
        UICamera.Notify(described.UseButton, "OnClick", null);
        // Clicking Use on the crafting table is expected to open the crafting panel with its
        // recipe page; up to 5 s of frames are allowed.
        Until(() => UnityEngine.Object.FindObjectOfType<RecipePageController>() != null, 5f);
        var panel = UnityEngine.Object.FindObjectOfType<UICraftingPanel>();
        var page = panel.GetComponentInChildren<RecipePageController>();
        Console.WriteLine("Crafting book: " + page.recipe.item.defn.name + " from " + string.Join(" + ", page.masterIngredentController.craftingIngredentControllers
            .Where(c => c.gameObject.activeSelf).Select(c => c.itemTitle.text)) + ", aether " + page.AetherCost.text);
        // Crafts twice; each pass needs fresh Cog and Spring on the bar, and each ends with the
        // item-get panel dismissed so the next pass starts clean.
        for (int craft = 0; craft < 2; craft++)
        {
            Console.WriteLine("Host: click Craft");
            // Only the release is sent to the Craft button.
            UICamera.Notify(panel.GetComponentInChildren<CraftSelectedButton>().gameObject, "OnPress", false);
            CraftingArea table = panel.CraftingArea;
            foreach (string key in new[] { "ITM_Cog", "ITM_Spring" })
            {
                Console.WriteLine("Host: drop " + ItemManager.Instance.GetUserItem(key).defn.name + " on the crafting table");
                var barItem = BarItem(key);
                // The press and release lift the item off the bar; the drop then hands the table
                // the bar item's GameObject as the dragged object.
                UICamera.Notify(barItem.gameObject, "OnPress", true); UICamera.Notify(barItem.gameObject, "OnPress", false); // picked off the bar
                UICamera.Notify(table.gameObject, "OnDrop", barItem.gameObject);
                // One frame lets the table take in the drop before the next item.
                EngineStandIn.Tick(1f / 30f);
            }
            Console.WriteLine("Host: drag aether from the aether meter onto the table");
            // The table is made NGUI's hovered object before the meter is pressed, so the aether
            // dragged from the meter lands over the table.
            UICamera.hoveredObject = table.gameObject;
            UICamera.Notify(UIGamePanelManager.Instance.TheHUD.UIAetherMeter.gameObject, "OnPress", true);
            Until(() => table.isReady, 2f);
            table.anim.Play("ANM__HammerTimeReady"); // the animation's end, which the engine stand-in does not play
            Until(() => table.HammerTimePanel.activeSelf, 2f);
            Console.WriteLine("Host: hammer the table");
            // Counts the requests already sent, so Skip(sent) below only looks at the ones this
            // hammering causes.
            int sent = GameServerStandIn.ExtensionRequests.Count;
            // The condition clicks the table each time it is checked, so every polled frame is one
            // more hammer blow until an UPDATE_USER_TRANSACTION request shows up or 5 s pass.
            Until(() => { UICamera.Notify(table.gameObject, "OnClick", null); return GameServerStandIn.ExtensionRequests.Skip(sent).Any(r => r.Cmd == "UPDATE_USER_TRANSACTION"); }, 5f);
            var transaction = GameServerStandIn.ExtensionRequests.Skip(sent).First(r => r.Cmd == "UPDATE_USER_TRANSACTION").Params;
            // Lists each item change as key and signed count: COUNT -1 prints "ITM_Cog -1", 1
            // prints "+1", and 0 prints "+0", because the first format section also covers zero.
            Console.WriteLine("Transaction sent: " + string.Join(", ", transaction.GetSFSArray("elements").Cast<ISFSObject>().Where(e => e.ContainsKey("ITEM_CHANGES"))
                .SelectMany(e => e.GetSFSArray("ITEM_CHANGES").Cast<ISFSObject>()).Select(c => c.GetUtfString("ITEM_KEY") + " " + c.GetInt("COUNT").ToString("+0;-0"))));
            Console.WriteLine("The crafting avatar holds its " + table.Hammer.name);
            UIItemGetPanel got = null;
            // The assignment inside the condition keeps the panel found, so it can be read after
            // the wait.
            Until(() => (got = UnityEngine.Object.FindObjectOfType<UIItemGetPanel>()) != null, 5f);
            Console.WriteLine("Host: tap the " + got.ItemName.text + " away");
            UICamera.Notify(got.transform.Find("Background").gameObject, "OnClick", null);
            Until(() => UnityEngine.Object.FindObjectOfType<UIItemGetPanel>() == null, 2f);
        }
        Console.WriteLine("Host: close the crafting table");
        UICamera.Notify(panel.transform.Find("Close").gameObject, "OnClick", null);
        Until(() => UnityEngine.Object.FindObjectOfType<UICraftingPanel>() == null, 5f);
        // Prints the bar again, so the counts can be compared with the ones shown before crafting.
        Inventory();
    }

    static void Battle()
    {
        string me = GameCore.Instance.Username;
        Console.WriteLine("Server: an automaton roams the room");
        // A "mob1" room variable in the workshop spawns the automaton at (5, 0, 5); setting it to
        // null later removes it.
        GameServerStandIn.SetRoomVariables("NML_Workshop", new Dictionary<string, object> {
            { "mob1", "<mob key='MOB_Automaton_1' name='Automaton' typeKey='MOB_Automaton'><trans><p x='5' y='0' z='5'/></trans></mob>" } });
        Mob mob = null;
        // Waits up to 10 s for the Mob to exist and finish loading before its position is used.
        Until(() => (mob = UnityEngine.Object.FindObjectOfType<Mob>()) != null && mob.IsLoaded, 10f);
        Console.WriteLine("Host: alice clicks the ground at the automaton and walks into it");
        Host.PressAt(mob.transform.position);
        // Waits for the last joined room to change from the workshop and keeps its name in
        // battleRoom, which SetRoom on the next lines depends on.
        Until(() => (battleRoom = GameCore.Instance.SmartFox.LastJoinedRoom.Name) != "NML_Workshop", 30f);
        Console.WriteLine("Server: battle room " + battleRoom + ", round 1");
        GameServerStandIn.SetUserVariables(me, new Dictionary<string, object> { { "combatantId", MyId } });
        // Round 1 with winState 0, one enemy at full 20 hp, and the player's status with no move
        // yet.
        SetRoom(("roundState", Round(1, 0)), ("npcs", Arr(Npc(20))), (me + "_status", Status(null)));
        // Waits up to 60 s for the scene transition to end and the battle logic to report ready;
        // the 1.5 s after it let the scene settle.
        Until(() => !Transition.TransitionManager.IsTransitioning && BattleRoomLogic.Instance != null && BattleRoomLogic.Instance.IsReady, 60f);
        EngineStandIn.Run(1.5f);
        var automaton = Combatant(NpcId);
        Console.WriteLine("Combatants: " + Health(Combatant(MyId)) + ", " + Health(automaton));
        foreach (var combatant in new[] { automaton, Combatant(MyId) })
        {
            Console.WriteLine("Host: right-click " + (combatant.IsPlayer ? "me" : "the automaton"));
            Host.RightClick(combatant.gameObject);
            // Single expects exactly one info panel, which is why each is closed through its
            // Background before the next right-click.
            var info = UnityEngine.Object.FindObjectsOfType<UIGamePanel>().Single(p => p is BattleUIEnemyInfo || p is BattleUIPlayerInfo);
            // Strips NGUI colour tags such as [FF0000] and [-] and drops empty labels, so only
            // readable text is printed.
            Console.WriteLine("Info panel: " + string.Join(", ", info.GetComponentsInChildren<UILabel>().Select(l => System.Text.RegularExpressions.Regex.Replace(l.text, @"\[[0-9A-F]{6}\]|\[-\]", "").Trim()).Where(t => t != "")));
            UICamera.Notify(info.transform.Find("Background").gameObject, "OnClick", null);
            EngineStandIn.Tick(1f / 30f);
        }
        Console.WriteLine("Battle bar: " + string.Join(", ", UIGamePanelManager.Instance.TheHUD.UIInventory.FilteredItems.Select(i => i.defn.name + " x" + i.Count)));
        Console.WriteLine("Host: drop the Wrench from the battle bar on the automaton");
        var wrench = BarItem("WPN_Wrench");
        UICamera.Notify(wrench.gameObject, "OnPress", true); UICamera.Notify(wrench.gameObject, "OnPress", false); // picked off the bar
        UICamera.Notify(automaton.gameObject, "OnDrop", wrench.gameObject);
        // Half a second of frames before the click that stops the spinner.
        EngineStandIn.Run(0.5f);
        Console.WriteLine("Host: click to stop the spinner");
        Input.SetMouseButton(0, true); EngineStandIn.Tick(0.05f); Input.SetMouseButton(0, false);
        // Ends once the 20 damage from the server answer has brought the automaton down; up to 30
        // s.
        Until(() => !automaton.IsAlive, 30f);
        Console.WriteLine("Combatants: " + Health(Combatant(MyId)) + ", " + Health(automaton));
        Console.WriteLine("Server: round 1 ends, battle won, 10 aether and loot table LT_Automaton; the automaton leaves the workshop");
        // Clears "mob1" in the workshop so the automaton is gone when the player returns.
        GameServerStandIn.SetRoomVariables("NML_Workshop", new Dictionary<string, object> { { "mob1", null } });
        // The end of the battle: round 1 with winState 1, the enemy at 0 hp, a star rating of 150
        // for MyId (a float, so Obj stores it with PutFloat), 10 aether as rewards and
        // LT_Automaton as the loot table.
        SetRoom(("roundState", Round(1, 1)), ("npcs", Arr(Npc(0))), ("difficulty", 0), ("stars", Arr(Obj(("id", MyId), ("rating", 150f)))),
            ("rewards", "<package><item itemKey=\"CUR_Aether\" amount=\"10\"/></package>"), ("lootTableKey", "LT_Automaton"), ("updateType", "end"));
        UIBattleWinPanel win = null;
        Until(() => (win = UnityEngine.Object.FindObjectOfType<UIBattleWinPanel>()) != null, 30f);
        // Gives the win panel's own animation time to run before its spinners are counted.
        EngineStandIn.Run(5.5f); // points fill, doors open, the earned spinners spin
        Console.WriteLine("Win panel shown, " + win.spinners.Count(s => s.On) + " loot spinners on");
        var background = win.transform.Find("Background").gameObject;
        Console.WriteLine("Host: tap the win panel");
        UICamera.Notify(background, "OnClick", null);
        EngineStandIn.Run(3f);
        // Only loot sections that were turned on as rewards are listed; Trim tidies entries whose
        // quantity label is empty.
        Console.WriteLine("Win panel: won " + string.Join(", ", win.lootSections.Where(s => s.ActivatedAsReward).Select(s => (s.itemIcon.mainTexture.name + " " + s.quantityLabel.text).Trim())));
        Console.WriteLine("Host: tap the win panel");
        UICamera.Notify(background, "OnClick", null);
        // Waits up to 60 s to be back in the workshop, out of the transition, with the room logic
        // ready, before MeetJasper uses the room's props.
        Until(() => GameCore.Instance.SmartFox.LastJoinedRoom.Name == "NML_Workshop" && !Transition.TransitionManager.IsTransitioning && ExplorableRoomLogic.instance != null, 60f);
        RoomTour.MeetJasper();
        Console.WriteLine("Back in room " + GameCore.Instance.CurrentRoomObject.RoomKey);
    }

    static void Until(Func<bool> done, float seconds)
    {
        // Ticks 1/30 s frames until the condition holds or the time runs out; for 2 s that is
        // about 60 frames, and the condition is checked once per frame plus once more below, so a
        // condition with side effects runs that often too.
        for (float t = 0; t < seconds && !done(); t += 1f / 30f) EngineStandIn.Tick(1f / 30f);
        // Throws rather than returns, so a step that never happens stops the whole tour.
        if (!done()) throw new TimeoutException("ItemTour: waited " + seconds + " s");
    }

    /// <summary>
    /// First throws if no bar slot holds the key; empty slots, whose UserItem is null, are skipped.
    /// </summary>
    static UIInventoryBarItem BarItem(string key) => UnityEngine.Object.FindObjectsOfType<UIInventoryBarItem>().First(b => b.UIUserItem.UserItem != null && b.UIUserItem.UserItem.ItemKey == key);
    static CombatantViewController Combatant(int id) => UnityEngine.Object.FindObjectsOfType<CombatantViewController>().Single(c => c.Id == id);
    /// <summary>
    /// Labels the player "me" and others by their health bar's name, e.g. "Automaton 20 hp".
    /// </summary>
    static string Health(CombatantViewController c) => (c.IsPlayer ? "me" : c.HealthBar.Name.text) + " " + c.currentHealth + " hp";
    /// <summary>
    /// Sets all the given variables in the battle room at once; battleRoom has to be set already.
    /// </summary>
    static void SetRoom(params (string name, object value)[] vars) => GameServerStandIn.SetRoomVariables(battleRoom, vars.ToDictionary(v => v.name, v => v.value));
    /// <summary>
    /// The player's status is always 100 of 100 hp; a move is added only when one is given.
    /// </summary>
    static ISFSObject Status(ISFSObject move) => move == null ? Obj(("id", MyId), ("curHp", 100), ("maxHp", 100)) : Obj(("id", MyId), ("curHp", 100), ("maxHp", 100), ("move", move));
    /// <summary>
    /// The round's end time is 30 s after the game's current time, written as "yyyy-MM-dd
    /// HH:mm:ss".
    /// </summary>
    static ISFSObject Round(int roundId, int winState) =>
        Obj(("roundId", roundId), ("winState", winState), ("roundEndTime", GameCore.Instance.CurrentTime.AddSeconds(30).ToString("yyyy-MM-dd HH:mm:ss")));
    static ISFSObject Npc(int hp) => Obj(("id", NpcId), ("npcKey", "NPC_Automaton"), ("name", "Automaton"), ("isAlly", false), ("curHp", hp), ("maxHp", 20),
        ("behaviour", "<behaviour><m typ=\"ran\" key=\"MV_Punch\"><nam>Punch</nam><a typ=\"0\" rat=\"1\"/></m>"
            + "<m typ=\"ran\" key=\"MV_Slam\"><nam>Slam</nam><a typ=\"0\" rat=\"1\"><info><thds><thd tar=\"Other:Primary\" dam=\"4:6:Blunt\"/></thds></info></a></m></behaviour>"), ("actSefs", new SFSArray()));
    static ISFSObject Loot(string key, int quantity) => Obj(("ITEM_KEY", key), ("QUANTITY", quantity));

    /// <summary>
    /// Picks the SFS put method by runtime type, in the order int, float, bool, string, array;
    /// anything else is cast to ISFSObject, so a double or long would throw InvalidCastException.
    /// </summary>
    static ISFSObject Obj(params (string key, object value)[] entries)
    {
        var o = new SFSObject();
        foreach (var (k, v) in entries)
            if (v is int i) o.PutInt(k, i); else if (v is float f) o.PutFloat(k, f); else if (v is bool b) o.PutBool(k, b);
            else if (v is string s) o.PutUtfString(k, s); else if (v is ISFSArray a) o.PutSFSArray(k, a); else o.PutSFSObject(k, (ISFSObject)v);
        return o;
    }

    /// <summary>
    /// Wraps the given objects, in order, in an SFSArray; no arguments give an empty array.
    /// </summary>
    static ISFSArray Arr(params ISFSObject[] items)
    {
        var a = new SFSArray();
        foreach (var item in items) a.AddSFSObject(item);
        return a;
    }
}
