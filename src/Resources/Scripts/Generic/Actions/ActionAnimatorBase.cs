/*
 * Base for Mecanim actions: holds the target Animator and, after the base errors, adds validity
 * errors when the Animator or its controller is unassigned.
 */
using InteractionSystem.Actions;
using UnityEngine;


public abstract class ActionAnimatorBase : Action
{
	#region General Action properties 

	
	public Animator Anim;

	#endregion 

	public override string ValidityErrors {
		get {
			string errors = "";
			errors+=base.ValidityErrors;
			if (Anim == null) {
				errors+="\n[Anim] has not been assigned.";
			}
			else if(Anim.runtimeAnimatorController == null) {
				errors+="\n[Animator] of [Anim] has not been assigned\n";
			}
			return errors;
		}
	}
}
