/*
 * Cutscene action that sets the Animator float parameter ParameterName to Value in one step;
 * validation adds an error for an empty ParameterName after the base Animator checks.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;

	[CutsceneItem("Animation (Mecanim)", "AnimatorSetFloat", new[]
		  {
			  CutsceneItemGenre.ActionItem
		  })]
	public class ActionAnimatorSetFloat : ActionAnimatorBase
	{
		public string ParameterName;
		public float Value;

		protected override void DoActionImpl(InteractionContext context)
		{
			Anim.SetFloat (ParameterName, Value);
		}

		public override string ValidityErrors
		{
			get
			{
				string errors = "";
				errors += base.ValidityErrors;
				if (string.IsNullOrEmpty (ParameterName))
				{
					errors += "\n[ParameterName] has not been assigned a string value.";
				}
				return errors;
			}
		}
	}
