/*
 * Drives one status-effect icon. It shows the effect's sprite and a row of coloured squares, one
 * per remaining round, and opens a floating info panel with the effect's title and description.
 * The controller creates it and calls CreateStatusEffect, which has to run before any input
 * arrives because the handlers read statusEffect. NGUI's OnPress, OnHover and OnDragOut messages
 * drive the panel. On touch devices a press first closes the panel the controller knows about,
 * then opens this one. With a mouse, hover shows the panel and exit hides it. Both the sprite and
 * the square colour are chosen by switching on the effect type.
 */
using System.Collections.Generic;
using Battle;
using UnityEngine;

public class BattleUIStatusEffect : MonoBehaviour
{
    public UISprite StatusEffectImage;
    /// <summary>
    /// Set by CreateStatusEffect. The Custom sprite case, the square colour and the info panel all
    /// read it.
    /// </summary>
    public BaseStatusEffect statusEffect;
    public GameObject StatusEffectTurnCounterSquare;
    /// <summary>
    /// Squares added by SetTurnsRemainingCounter. Each call destroys the squares listed here before
    /// it adds new ones.
    /// </summary>
    public List<GameObject> TurnsRemainingList = new List<GameObject>();
    public BattleUIStatusEffectInfo statusInfoPrefab;
    /// <summary>
    /// Live info panel instance, null while hidden. The null check keeps a second copy from
    /// opening.
    /// </summary>
    private BattleUIStatusEffectInfo statusInfo;
    public BattleUIStatusController controller;
    public UIGrid uiGrid;

    public void CreateStatusEffect(BaseStatusEffect statusEffect)
    {
       // Stored first because SetSprite's Custom case and the turn squares' colour both read this
       // field.
       this.statusEffect = statusEffect;
       SetSprite(statusEffect.Type);
       SetTurnsRemainingCounter(statusEffect.RoundsLeft);
    }

    /// <summary>
    /// Types without a case leave the sprite name that the prefab already has.
    /// </summary>
    private void SetSprite(StatusEffectType statusEffectType)
    {
        switch (statusEffectType)
        {
            case StatusEffectType.Burning:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Burn";
                break;
            case StatusEffectType.Stunned:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Stun";
                break;
            case StatusEffectType.Leaking:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Leak";
                break;
            case StatusEffectType.DefensiveBubble:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_DefensiveBubble";
                break;
            case StatusEffectType.Dizzy:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Dizzy";
                break;
            case StatusEffectType.Confused:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Confused";
                break;
            case StatusEffectType.Oily:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Oil";
                break;
            case StatusEffectType.Wetness:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Wet";
                break;
            case StatusEffectType.Empowered:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Empowered";
                break;
            case StatusEffectType.Rage:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Rage";
                break;
            case StatusEffectType.Stabilised:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Stability";
                break;
            case StatusEffectType.Focus:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Focus";
                break;
            case StatusEffectType.Shocked:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Shock";
                break;
            case StatusEffectType.Revenge:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Revenge";
                break;
            case StatusEffectType.Unleash:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Unleash";
                break;
            case StatusEffectType.Rejuvenation:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Rejuvenate";
                break;
            case StatusEffectType.Frozen:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Frozen";
                break;
            case StatusEffectType.Cold:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Cold";
                break;
            case StatusEffectType.FogFire:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_FogFire";
                break;
            // FogFireShield reuses the FogFire sprite.
            case StatusEffectType.FogFireShield:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_FogFire";
                break;
            case StatusEffectType.Inferno:
                StatusEffectImage.spriteName = "UI_BTL_POP_Status_Inferno";
                break;
            case StatusEffectType.Custom:
                // Custom effects use their own icon name. When none is set they fall back to the
                // Unleash sprite.
                StatusEffectImage.spriteName = (string.IsNullOrEmpty(statusEffect.CustomIcon))
                    ? "UI_BTL_POP_Status_Unleash"
                    : statusEffect.CustomIcon;
                break;
        }
    }

    /// <summary>
    /// RGB values run from 0 to 1, with alpha 1. Several types share a colour, for example Burning,
    /// Rage and Unleash. Custom and any unlisted type get white.
    /// </summary>
    private Color GetColor(StatusEffectType statusEffectType)
    {
        switch (statusEffectType)
        {
            case StatusEffectType.Burning:
                return new Color(0.878f, 0.431f, 0.27f);
            case StatusEffectType.Stunned:
                return new Color(0.858f, 0.603f, 0.219f);
            case StatusEffectType.Leaking:
                return new Color(0.596f, 0.713f, 0.501f);
            case StatusEffectType.DefensiveBubble:
                return new Color(0.384f, 0.756f, 0.741f);
            case StatusEffectType.Dizzy:
                return new Color(0.874f, 0.627f, 0.258f);
            case StatusEffectType.Confused:
                return new Color(0.835f, 0.764f, 0.3967f);
            case StatusEffectType.Oily:
                return new Color(0.521f, 0.439f, 0.494f);
            case StatusEffectType.Wetness:
                return new Color(0.458f, 0.65f, 0.917f);
            case StatusEffectType.Empowered:
                return new Color(0.741f, 0.545f, 0.941f);
            case StatusEffectType.Rage:
                return new Color(0.878f, 0.431f, 0.27f);
            case StatusEffectType.Stabilised:
                return new Color(0.568f, 0.694f, 0.772f);
            case StatusEffectType.Focus:
                return new Color(0.521f, 0.572f, 0.67f);
            case StatusEffectType.Shocked:
                return new Color(0.925f, 0.788f, 0.203f);
            case StatusEffectType.Revenge:
                return new Color(0.384f, 0.756f, 0.741f);
            case StatusEffectType.Unleash:
                return new Color(0.878f, 0.431f, 0.27f);
            case StatusEffectType.Rejuvenation:
                return new Color(0.835f, 0.764f, 0.3967f);
            case StatusEffectType.Frozen:
                return new Color(0.5f, 0.94f, 0.99f);
            case StatusEffectType.Cold:
                return new Color(0.71f, 0.93f, 0.96f);
            case StatusEffectType.FogFire:
                return new Color(0.48f, 0.64f, 0.11f);
            case StatusEffectType.FogFireShield:
                return new Color(0.48f, 0.64f, 0.11f);
            case StatusEffectType.Inferno:
                return new Color(0.878f, 0.258f, 0.152f);
            default:
                return Color.white;
        }
    }

    /// <summary>
    /// Rebuilds the counter with one square per remaining round. A count of 0 or less leaves no
    /// squares.
    /// </summary>
    public void SetTurnsRemainingCounter(int count)
    {
        foreach (var i in TurnsRemainingList)
        {
            NGUITools.Destroy(i);
        }

        for (int i = 1; i <= count; i++)
        {
            var square = NGUITools.AddChild(uiGrid.gameObject, StatusEffectTurnCounterSquare);
            // Squares take the effect's colour, the same colour the info panel's title is tinted
            // from.
            square.GetComponent<UISprite>().color = GetColor(statusEffect.Type);
            TurnsRemainingList.Add(square);
            uiGrid.Reposition();
        }
        
        Debug.Log("///"+count);
        // The offset passed is -(count × cellWidth) × 0.25. For example, 3 squares with a
        // cellWidth of 20 give -15.
        uiGrid.transform.SetXPosLocal(-(count * uiGrid.cellWidth) * 0.25f);
        uiGrid.Reposition();
    }
    
    private void OnPress(bool isDown)
    {
        // Acts only on touch devices, only for touch ID 0, and only on the press-down edge.
        if (Utils.IsTouch && UICamera.currentTouchID == 0 && isDown)
        {
            // Closes whatever panel is open, possibly this icon's own, and then opens a fresh one.
            // Repeated taps therefore reopen the panel each time.
            controller.HideCurrentStatusEffectInfoPanel();
            HideStatusEffectInfoPanel();
            ActivateStatusEffectInfoPanel();
        }
    }
    
    private void OnHover(bool isOver)
    {
        // Hover is ignored on touch devices. With a mouse the panel shows while the pointer is
        // over the icon.
        if (!Utils.IsTouch)
        {
            if (isOver)
            {
                ActivateStatusEffectInfoPanel();
            }
            else
            {
                HideStatusEffectInfoPanel();
            }
        }
    }

    /// <summary>
    /// Does nothing while a panel already exists. Otherwise it registers this icon with the
    /// controller and spawns the panel as a child at local offset (-140, 110) with unit scale. It
    /// then fills the panel from the effect's title, colour and description.
    /// </summary>
    private void ActivateStatusEffectInfoPanel()
    {
        if (statusInfo == null)
        {
            controller.SetCurrentStatusEffectInfoPanel(this);
            statusInfo = Instantiate(statusInfoPrefab);
            statusInfo.transform.SetParent(transform);
            // Scale and position are set after parenting because SetParent keeps the world
            // transform by default.
            statusInfo.transform.localScale = Vector3.one;
            statusInfo.transform.localPosition = new Vector3(-140f, 110f, 0f);
            statusInfo.Show(statusEffect.GetTitle(), GetColor(statusEffect.Type), statusEffect.GetDescription());
        }
    }

    /// <summary>
    /// Public so the controller can close this icon's panel. BattleUIStatusEffectInfo.Hide animates
    /// out or destroys the instance, and dropping the reference at once lets a new panel open
    /// straight away.
    /// </summary>
    public void HideStatusEffectInfoPanel()
    {
        if (statusInfo != null)
        {
            statusInfo.Hide();
            statusInfo = null;
        }
    }
    
    /// <summary>
    /// Dragging off the icon closes its panel, whatever the input type.
    /// </summary>
    private void OnDragOut()
    {
        HideStatusEffectInfoPanel();
    }
}
