/*
 * Cutscene action that fires the Animator trigger named by Trigger; validation reports an empty
 * Trigger after the base Animator checks.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;

	[CutsceneItem("Animation (Mecanim)", "AnimatorSetTrigger", new[]
		  {
			  CutsceneItemGenre.ActionItem
		  })]
	public class ActionAnimatorSetTrigger : ActionAnimatorBase
	{
		public string Trigger;

		protected override void DoActionImpl (InteractionContext context)
		{
			Anim.SetTrigger (Trigger);
		}

		public override string ValidityErrors {
			get {
				string errors = "";
				errors+=base.ValidityErrors;
				if (string.IsNullOrEmpty (Trigger)) {
					errors+="\n[Trigger] has not been assigned a string value.";
				}
				return errors;
			}
		}
	}
