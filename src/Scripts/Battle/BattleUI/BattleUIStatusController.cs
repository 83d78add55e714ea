/*
 * Builds the row of status-effect icons in an NGUI grid and tracks which icon's info panel is
 * open. AddStatusEffects rebuilds the row from scratch: it destroys the previous objects, adds one
 * icon per displayable effect, then pads with empty squares until six entries exist. Each icon
 * gets a back-reference to this controller. The icon uses it to register itself as the owner of
 * the open panel and to close another icon's panel.
 */
using System.Collections.Generic;
using Battle;
using UnityEngine;

public class BattleUIStatusController : MonoBehaviour
{
    public GameObject EffectPrefab;
    public GameObject EmptySquarePrefab;
    public UIGrid EffectUIGrid;
    public Dictionary<StatusEffectType, BattleUIStatusEffect> ActiveStatusEffects = new Dictionary<StatusEffectType, BattleUIStatusEffect>();
    public List<GameObject> EffectsList = new List<GameObject>();
    
    /// <summary>
    /// Padding target for the row. With 4 icons, 2 empty squares are added. With 6 or more icons,
    /// none are added.
    /// </summary>
    private int TotalEffectsCount = 6;

    private BattleUIStatusEffect currentStatusEffectInfoPanel;


    public void AddStatusEffects(IEnumerable<BaseStatusEffect> statusEffects)
    {
        foreach (var effectObject in EffectsList)
        {
            NGUITools.Destroy(effectObject);
        }
        EffectsList.Clear();
        foreach (var statusEffect in statusEffects)
        {
            AddStatusEffect(statusEffect);
        }
        for (int i = EffectsList.Count; i < TotalEffectsCount; i++)
        {
            AddEmptyStatusEffect();
        }
    }   
    
    public void AddStatusEffect(BaseStatusEffect statusEffect)
    {
        // Armour, Dodge and HasRage get no icon, so they also do not count toward the six entries.
        if (
            statusEffect.Type == StatusEffectType.Armour ||
            statusEffect.Type == StatusEffectType.Dodge ||
            statusEffect.Type == StatusEffectType.HasRage
            )
        {
            return;
        }
        
        var effectObject = NGUITools.AddChild(EffectUIGrid.gameObject, EffectPrefab);
        
        var effectScript = effectObject.GetComponent<BattleUIStatusEffect>();
        // The icon calls back through this reference to register and close the shared info panel.
        effectScript.controller = this;
        effectScript.CreateStatusEffect(statusEffect);

        EffectsList.Add(effectObject);
        EffectUIGrid.Reposition();
    }

    private void AddEmptyStatusEffect()
    {
        // Add an empty square to signify the end of the number of status effects. (like a "mark every 5")
        var visualObject = NGUITools.AddChild(EffectUIGrid.gameObject, EmptySquarePrefab);
        EffectsList.Add(visualObject);
    }

    public void SetCurrentStatusEffectInfoPanel(BattleUIStatusEffect statusEffectInfoPanel)
    {
        currentStatusEffectInfoPanel = statusEffectInfoPanel;
    }

    /// <summary>
    /// Closes the panel of whichever icon registered last, then forgets it. Does nothing when no
    /// icon is registered.
    /// </summary>
    public void HideCurrentStatusEffectInfoPanel()
    {
        if (currentStatusEffectInfoPanel != null)
        {
            currentStatusEffectInfoPanel.HideStatusEffectInfoPanel();
            currentStatusEffectInfoPanel = null;
        }
    }
}
