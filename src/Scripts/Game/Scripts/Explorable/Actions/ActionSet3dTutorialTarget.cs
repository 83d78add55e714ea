/*
 * Points the HUD tutorial at Target's object after DisplayTutorialDelay, with a zero offset, no
 * text and the PrimaryAction flag, then sets TapHelper to TapWorldObject. If Target is unset, the
 * tutorial target is removed and TapHelper is left unchanged.
 */
using UnityEngine;
using System;
using InteractionSystem.Actions;
using CinemaDirector;
using InteractionSystem.Manager;

[CutsceneItem("None", "Set3dTutorialTarget", CutsceneItemGenre.ActionItem)]
public class ActionSet3dTutorialTarget : InteractionSystem.Actions.Action 
{
	public Transform Target;
    public bool PrimaryAction = true;
    public float DisplayTutorialDelay;

	#region implemented abstract members of Action

	protected override void DoActionImpl (InteractionContext context)
	{
		if(Target == null)
		{
			UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget();
            return;
		}

        UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(
            Target.gameObject,
			false,
			DisplayTutorialDelay,
			Vector3.zero,
			null,
			PrimaryAction);
        TapHelper.state = TapHelper.HelperStates.TapWorldObject;
	}

	#endregion
}
