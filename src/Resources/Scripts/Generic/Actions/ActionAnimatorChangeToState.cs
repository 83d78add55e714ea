/*
 * Obsolete cutscene action that cross-fades Anim to a named state over BlendTime. Any exception is
 * caught and logged with the state name, using this game object as the log context. Validation
 * also requires a non-empty StateName.
 */
using System;
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;

	[System.Obsolete]
	[CutsceneItem("Animation (Mecanim)", "AnimatorChangeToState", new[]
		  {
			  CutsceneItemGenre.ActionItem
		  })]
	public class ActionAnimatorChangeToState : ActionAnimatorBase
	{
		public string StateName;
		public float BlendTime;


		protected override void DoActionImpl (InteractionContext context)
		{
			try {
				Anim.CrossFade(StateName, BlendTime);
			} catch {
				Debug.LogError("Animator Change State Failed ["+StateName+"]", this.gameObject);
			}
		}

		public override string ValidityErrors {
			get {
				string errors = "";
				errors+=base.ValidityErrors;
				if (string.IsNullOrEmpty (StateName)) {
					errors += "\n[StateName] has not been assigned a string value.";
				}
				return errors;
			}
		}
	}
