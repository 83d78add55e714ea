/*
 * Cutscene action that sets the Animator bool parameter named by Trigger to IsTrue, which is true
 * by default; validation adds an error when Trigger is empty, on top of the Animator checks.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;

	[CutsceneItem("Animation (Mecanim)", "AnimatorSetBool", new[]
		  {
			  CutsceneItemGenre.ActionItem
		  })]
	public class ActionAnimatorSetBool : ActionAnimatorBase
	{
		public string Trigger;
		public bool IsTrue = true;

		protected override void DoActionImpl (InteractionContext context)
		{
			Anim.SetBool (Trigger, IsTrue);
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
