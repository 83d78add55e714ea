/*
 * Drives one battle round through the room variables and checks how the client resolves it. A move
 * result carrying one hit record is applied to the NPC combatant. An end-of-round update then
 * replaces that combatant's status effects with the server's counted-down list. The combatant
 * object is fetched once and checked after both updates, so the test relies on it lasting across
 * rounds.
 */
using System.Linq;
using Battle;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

public class J38_MoveResolutionTests : EngineTest
{
    /// <summary>
    /// Builds a status-effect record in the shape the server sends: an XML definition keyed Stunned
    /// and the rounds it has left. It is used both in the hit and in the next round's NPC state.
    /// </summary>
    static ISFSObject Stunned(int roundsLeft) => BattleHost.Obj(("def", "<sed key=\"Stunned\"/>"), ("left", roundsLeft));

    [Fact]
    public void J38_AMovesHitsAndEffectsApplyAndEffectsCountDown()
    {
        BattleHost.StartBattle();
        var automaton = BattleHost.Combatant(BattleHost.NpcId);

        // The server's result of my move: one hit of 7 on the automaton that stuns it for 2 rounds.
        var hit = BattleHost.Obj(("id", BattleHost.NpcId), ("dam", "7"), ("hitactsefs", new SFSArray()), ("sefs", BattleHost.Arr(Stunned(2))));
        // The move is keyed by its source, its target and round 1, and holds a list of hits; each
        // hit has an index and the records of whom it struck.
        var move = BattleHost.Obj(("id", BattleHost.Obj(("src", BattleHost.MyId), ("tar", BattleHost.NpcId), ("rnd", 1))),
            ("hits", BattleHost.Arr(BattleHost.Obj(("hit", 0), ("recs", BattleHost.Arr(hit))))));
        BattleHost.SetRoom(("tester_status", BattleHost.Obj(("id", BattleHost.MyId), ("curHp", 100), ("maxHp", 100), ("move", move))), ("tester_action", "move"));
        // One second lets the move play out before its damage, damage number and effect visual are
        // checked; 13 is what the assertion expects after the hit of 7.
        EngineStandIn.Run(1f);
        Assert.Equal(13, automaton.currentHealth);
        Assert.Equal("7", automaton.HealthBar.DamageNumbersController.GetComponentInChildren<BattleUIDamageNumber>().amountLabel.text);
        Assert.Equal(2, automaton.StatusEffects.Single(s => s.Type == StatusEffectType.Stunned).RoundsLeft);
        Assert.Contains(automaton.Avatar.GetComponentsInChildren<Transform>(), t => t.name == "VFX_Stunned(Clone)"); // its visual on the avatar

        // At the next round the server has counted the stun down.
        BattleHost.SetRoom(("roundState", BattleHost.Round(2, 0)), ("npcs", BattleHost.Arr(BattleHost.Npc(13, BattleHost.Arr(Stunned(1))))), ("updateType", "end"));
        EngineStandIn.Run(2f);
        Assert.Equal(1, automaton.StatusEffects.Single(s => s.Type == StatusEffectType.Stunned).RoundsLeft);
        // A stun that still has rounds left keeps the automaton from moving.
        Assert.False(automaton.CanMove());
    }
}
