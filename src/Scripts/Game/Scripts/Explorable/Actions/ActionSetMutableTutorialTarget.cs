/*
 * Guides the player through a sequence of props. The tutorial points at the prop for the first
 * entry whose item the player has no user item for. Once every item is held, it points at
 * FinalTarget, or it removes the tutorial target if FinalTarget is empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using InteractionSystem.Actions;
using CinemaDirector;
using Item;

[CutsceneItem("None", "SetMutableTutorialTarget", CutsceneItemGenre.ActionItem)]
public class ActionSetMutableTutorialTarget : InteractionSystem.Actions.Action 
{
	public string FinalTarget;
	/// <summary>
	/// Parallel with TargetItemKeys: index i names the prop to highlight while item i is missing,
	/// so TargetItemKeys needs at least as many entries as Targets.
	/// </summary>
	public List<string> Targets = new List<string>();
    public List<string> TargetItemKeys = new List<string>();
    public float DisplayTutorialDelay;

    public override string ValidityErrors
    {
        get { return string.Concat("", base.ValidityErrors); }
    }

    #region implemented abstract members of Action

    protected override void DoActionImpl (InteractionContext context)
    {
        // -1 means every listed item is held.
        int newTargetIndex = AssessState();

        if (newTargetIndex < 0)
        {
            if (string.IsNullOrEmpty(FinalTarget))
            {
                Debug.Log("Calling remove target");
                UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget();
                return;
            }

            var finalTarget = ExplorableRoomLogic.instance.FindProp(FinalTarget);

            // If FinalTarget names no prop, nothing changes and any existing tutorial target
            // stays.
            if(finalTarget != null && finalTarget.gameObject != null)
            {
                UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(
                    finalTarget.gameObject,
                    false,
                    DisplayTutorialDelay,
                    new Vector3(),
                    "");
                return;
            }
        }
        else
        {
            var target = ExplorableRoomLogic.instance.FindProp(Targets[newTargetIndex]);

            if(target != null && target.gameObject != null)
            {
                UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(
                    target.gameObject,
                    false,
                    DisplayTutorialDelay,
                    new Vector3(),
                    "");
            }
        }
    }

    /// <summary>
    /// For example, with Targets [A, B] and keys [x, y], a player holding x but not y gets 1, so B
    /// is highlighted. Only a null user item counts as missing, so a zero count counts as held.
    /// </summary>
    private int AssessState()
    {
        for (int i = 0; i < Targets.Count; i++)
        {
            if (ItemManager.Instance.GetUserItem(TargetItemKeys[i]) == null)
            {
                Debug.Log("Player does not have  " + TargetItemKeys[i]);
                return i;
            }
        }
        return -1;
    }

    #endregion
}
