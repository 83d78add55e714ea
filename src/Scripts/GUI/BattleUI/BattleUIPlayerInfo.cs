/*
 * Fills the player info panel from a combatant view: title, optional descriptor, status effects,
 * health and a level readout.
 */
using Battle;
using UnityEngine;

public class BattleUIPlayerInfo : UIGamePanel
{
    public UILabel Title;
    public UILabel Descriptor;
    public UILabel PlayerLevel;
    public BattleUIStatusController StatusController;
    [SerializeField]
    private GameObject levelParent;
    public BattleUIHealthBar HealthBar;

    public void Create(CombatantViewController c)
    {
        // A player with level zero or less has the level container hidden when one is assigned,
        // and the label text is left as it was; non-players get an empty level label instead.
        if (c.IsPlayer)
        {
            if (c.CurrentLevel <= 0)
            {
                if (levelParent)
                {
                    levelParent.SetActive(false);
                }
            }
            else
            {
                PlayerLevel.text = c.CurrentLevel.ToString();
            }
        }
        else
        {
            PlayerLevel.text = "";
        }
        StatusController.AddStatusEffects(c.StatusEffects);
        Title.text = c.CombatantName;
        // Descriptor is optional, and the Unity null check skips it when it is not assigned.
        if (Descriptor) Descriptor.text = c.CombatantName;
        HealthBar.Create(c.currentHealth, c.maxHealth);
    }
}
