/*
 * Points the HUD tutorial at the fixed world position Target after DisplayTutorialDelay. There are
 * no checks, so every run sets the target, and a fresh vector is built from Target's components.
 */
using UnityEngine;
using System;
using InteractionSystem.Actions;
using CinemaDirector;

[CutsceneItem("None", "SetTutorialTarget", CutsceneItemGenre.ActionItem)]
public class ActionSetTutorialVectorTapTarget : InteractionSystem.Actions.Action 
{
	public Vector3 Target;
	public float DisplayTutorialDelay;

	public override string ValidityErrors
	{
		get { return string.Concat("", base.ValidityErrors); }
	}

	#region implemented abstract members of Action

	protected override void DoActionImpl (InteractionContext context)
	{
		UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(
			new Vector3(
				Target.x,
				Target.y,
				Target.z),
			DisplayTutorialDelay);
	}

	#endregion
}
