/*
 * Highlights the prop named Target after DisplayTutorialDelay. If InventoryTarget is non-empty, it
 * sets a drag target from that inventory entry onto the prop; otherwise it sets a tap target. An
 * empty Target removes the tutorial target.
 */
using UnityEngine;
using System;
using InteractionSystem.Actions;
using CinemaDirector;

[CutsceneItem("None", "SetTutorialTarget", CutsceneItemGenre.ActionItem)]
public class ActionSetTutorialTarget : InteractionSystem.Actions.Action 
{
	public string Target;
    public string InventoryTarget = "";
    public float DisplayTutorialDelay;

    public override string ValidityErrors
    {
        get { return string.Concat("", base.ValidityErrors); }
    }

	#region implemented abstract members of Action

	protected override void DoActionImpl (InteractionContext context)
    {
        // An empty name clears the tutorial target and skips the prop lookup.
        if (Target.Length <= 0)
        {
            UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget();
            return;
        }

        var target = ExplorableRoomLogic.instance.FindProp(Target);

        if (target != null && target.gameObject != null)
        {
            if (InventoryTarget.Length > 0)
            {
                UIGamePanelManager.Instance.TheHUD.UITutorial.SetInventoryDragTarget(
                    InventoryTarget,
                    target.gameObject,
                    DisplayTutorialDelay,
                    "",
                    false);
            }
            else
            {
                UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(
                    target.gameObject,
                    false,
                    DisplayTutorialDelay,
                    new Vector3(),
                    "",
                    true,
                    false);
            }

            return;
        }

        // Reached only when the prop lookup fails, since both successful branches return first.
        TapHelper.state = TapHelper.HelperStates.TapWorldObject;
	}

	#endregion
}
