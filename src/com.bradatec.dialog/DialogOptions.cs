/*
 * Per-dialog settings passed into dialog setup. Its chainable setters turn off the up and down
 * tweens and return the same instance.
 */
using UnityEngine;

[System.Serializable]
public class DialogOptions
{
    //--------------------------------------------------------------------------------------------------------------
    #region Public

    public enum Originator{ remote, player, npc } 

    public float autoCompleteTime = 0f;
    public Vector3 extraWorldOffset = Vector3.zero;
    public bool allowOffScreen = true;
    public bool tweenUp = true;
    public bool tweenDown = true;
    /// <summary>
    /// Defaults to npc; UIBanterPanel.BeginDialog marks the panel as the player's own only when
    /// this is player.
    /// </summary>
    public Originator originator = Originator.npc;

    [HideInInspector] public bool isPlayerChat = false;

    #endregion

    //--------------------------------------------------------------------------------------------------------------
    #region OptionSetters

    public DialogOptions WithoutTween()
    {
        tweenDown = false;
        tweenUp = false;

        return this;
    }

    public DialogOptions WithoutTweenDown()
    {
        tweenDown = false;

        return this;
    }

    #endregion
}
