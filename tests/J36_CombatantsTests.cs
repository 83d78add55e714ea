/*
 * Engine tests for battle combatants. Each test starts a battle and pushes room state through
 * BattleHost.SetRoom. It lets EngineStandIn.Run advance time so the battle reacts, then checks the
 * combatants and the battle UI.
 */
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
        // Npc(12) leaves the automaton at 12 of 20 health, as the "12/20" label in the info test
        // shows, so 0.6 is expected to three decimal places. My health stays at 100.
        Assert.Equal(0.6f, automaton.HealthPercentage, 3);
        Assert.Equal(100, me.currentHealth);
    }

    [Fact]
    public void J36_AnNpcsArmourGoesWithItsLastEffect()
    {
        BattleHost.StartBattle();
        var automaton = BattleHost.Combatant(BattleHost.NpcId);
        // Round 2 starts with the automaton armoured; in round 3 it has no effect left.
        BattleHost.SetRoom(("roundState", BattleHost.Round(2, 0)), ("npcs", BattleHost.Arr(BattleHost.Npc(20, BattleHost.Arr(BattleHost.Obj(("def", "<sed key=\"Armour\"/>"), ("left", 2), ("value", 3)))))), ("updateType", "end"));
        EngineStandIn.Run(2f);
        // An Armour effect with value 3 and 2 rounds left sets NpcArmorValue to 3.
        Assert.Equal(3, automaton.NpcArmorValue);

        // The round-3 update lists the automaton with no effects at all, which must bring its
        // armour back to 0.
        BattleHost.SetRoom(("roundState", BattleHost.Round(3, 0)), ("npcs", BattleHost.Arr(BattleHost.Npc(20))), ("updateType", "end"));
        EngineStandIn.Run(2f);
        Assert.Equal(0, automaton.NpcArmorValue);
    }

    [Fact]
    public void J36_ARightClickOnACombatantOpensItsInfoWithItsEffects()
    {
        BattleHost.StartBattle();
        var automaton = BattleHost.Combatant(BattleHost.NpcId);
        // Round 2 starts with the automaton hurt and stunned for 2 rounds.
        BattleHost.SetRoom(("roundState", BattleHost.Round(2, 0)), ("npcs", BattleHost.Arr(BattleHost.Npc(12, BattleHost.Arr(BattleHost.Obj(("def", "<sed key=\"Stunned\"/>"), ("left", 2)))))), ("updateType", "end"));
        EngineStandIn.Run(2f);

        // Simulates a press and release on the automaton through UICamera's static touch state.
        // The defaults are restored afterwards so later input is not read as a right click.
        UICamera.currentTouch = new UICamera.MouseOrTouch();
        UICamera.currentTouchID = -2; // a right click
        UICamera.Notify(automaton.gameObject, "OnPress", true);
        UICamera.Notify(automaton.gameObject, "OnPress", false);
        UICamera.currentTouch = null;
        UICamera.currentTouchID = -1;
        var info = Object.FindObjectOfType<BattleUIEnemyInfo>();
        Assert.Equal("Automaton", info.Title.text);
        Assert.Equal("12/20", info.HealthBar.HealthLabel.text);
        Assert.Equal("Slam", info.SpecialAttackDescription.Title.text);
        Assert.Contains("Blunt", info.SpecialAttackDescription.Description.text);
        var stun = info.StatusController.GetComponentInChildren<BattleUIStatusEffect>();
        Assert.Equal("UI_BTL_POP_Status_Stun", stun.StatusEffectImage.spriteName);
        // Stunned with 2 rounds left should show two turn markers.
        Assert.Equal(2, stun.TurnsRemainingList.Count);
        UICamera.Notify(stun.gameObject, "OnHover", true);
        Assert.Equal("STUNNED", stun.GetComponentInChildren<BattleUIStatusEffectInfo>().title.text);

        // A click on the background closes the info panel, so after a second of run time no
        // BattleUIEnemyInfo remains.
        UICamera.Notify(info.transform.Find("Background").gameObject, "OnClick", null);
        EngineStandIn.Run(1f);
        Assert.Null(Object.FindObjectOfType<BattleUIEnemyInfo>());
    }
}
