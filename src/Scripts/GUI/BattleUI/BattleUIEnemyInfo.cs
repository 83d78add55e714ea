/*
 * Fills the enemy info panel from a combatant view: the name, both moves described with enemy heal
 * colours and their charge counts, status effects, health, and one descriptor line each for
 * armour, dodge and rage. Descriptor is cleared first, so calling Create again does not stack
 * lines.
 */
using UnityEngine;

public class BattleUIEnemyInfo : UIGamePanel
{
    public UILabel Title;
    public UILabel Descriptor;
    public BattleUIStatusController StatusController;
    public BattleUIAttackDescription StandardAttackDescription;
    public BattleUIAttackDescription SpecialAttackDescription;
    public BattleUIHealthBar HealthBar;

    public void Create(Battle.CombatantViewController c)
    {
        Title.text = c.CombatantName;
        StandardAttackDescription.Create(c.NpcBehaviour.NormalAction,c.NpcBehaviour.NormalMove.Name, true, c.NpcBehaviour.NormalMove.Charge);
        SpecialAttackDescription.Create(c.NpcBehaviour.SpecialAction, c.NpcBehaviour.SpecialMove.Name, true, c.NpcBehaviour.SpecialMove.Charge);
        StatusController.AddStatusEffects(c.StatusEffects);
        HealthBar.Create(c.currentHealth, c.maxHealth);
        Descriptor.text = "";
        // Example: an armour value of 5 adds Armor: Blocks hits under 5 damage; a value of zero or
        // less adds nothing, and the same holds for dodge.
        if (c.NpcArmorValue > 0)
        {
            Descriptor.text += "Armor: Blocks hits under " + c.NpcArmorValue + " damage.\n";
        }

        if (c.NpcDodgeValue > 0)
        {
            Descriptor.text += "Dodge: Evades hits over " + c.NpcDodgeValue + " damage.\n";
        }

        if (c.NpcHasRage)
        {
            Descriptor.text += "Rage: Will become more enraged each time it is damaged.\n";
        }
    }
}
