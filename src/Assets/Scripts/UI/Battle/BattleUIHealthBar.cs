/*
 * Shows a battle health bar as a fill fraction plus a "current/max" text label. Create sets both
 * values, and UpdateHealth later changes only the current value against the stored maximum.
 */
using UnityEngine;

public class BattleUIHealthBar : MonoBehaviour
{
    public UISprite HealthBar;
    public UILabel HealthLabel;

    public float currentHealth;
    public float maxHealth;

    /// <summary>
    /// Worked example: Create(30, 120) sets the fill to 0.25 and the label to "30/120".
    /// </summary>
    public void Create(int current, int max)
    {
        currentHealth = current;
        maxHealth = max;
        HealthBar.fillAmount = (float)currentHealth / (float)maxHealth;
        HealthLabel.text = currentHealth + "/" + maxHealth;
    }

    /// <summary>
    /// Keeps maxHealth from the last Create call, so Create must run first.
    /// </summary>
    public void UpdateHealth(int Health)
    {
        currentHealth = Health;
        HealthBar.fillAmount = (float)currentHealth / (float)maxHealth;
        HealthLabel.text = currentHealth + "/" + maxHealth;
    }
}
