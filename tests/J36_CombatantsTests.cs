using System.Linq;
using Battle;
using UnityEngine;
using Xunit;

public class J36_CombatantsTests : EngineTest
{
    [Fact]
    public void J36_CombatantsFollowTheBattleRoomsVariables()
    {
        BattleHost.StartBattle();
        var me = BattleHost.Combatant(BattleHost.MyId);
        var automaton = BattleHost.Combatant(BattleHost.NpcId);
        Assert.True(me.IsPlayer && me.IsAlly && !automaton.IsPlayer && !automaton.IsAlly);
        Assert.Equal("Automaton", automaton.HealthBar.Name.text);
        Assert.Equal(1f, automaton.HealthPercentage);
        Assert.Equal("Medic", me.HealthBar.ClassSpriteIcons.Single(i => i.enabled).name); // the class icon of my profession

        // The server scales the automaton's health mid-round.
        BattleHost.SetRoom(("npcs", BattleHost.Arr(BattleHost.Npc(12))), ("updateType", "refreshPcs"));
        EngineStandIn.Run(0.1f);
        Assert.Equal(0.6f, automaton.HealthPercentage, 3);
        Assert.Equal(100, me.currentHealth);
    }
}
