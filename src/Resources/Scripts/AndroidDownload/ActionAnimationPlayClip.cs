/*
 * Cutscene action that plays a named clip on a legacy Animation component. PreAction looks the
 * clip up by Key, DoActionImpl plays it only if it was found, and TimeToComplete reports the
 * clip's length, or 0 when Target or the clip is missing.
 */
using System;
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;


[CutsceneItem("Animation (Animation)", "PlayAnimation", new[]
	 {
		 CutsceneItemGenre.ActionItem
	 })]
public class ActionAnimationPlayClip:InteractionSystem.Actions.Action
{
	public Animation Target;
	public string Key;

	AnimationClip clip;

	protected override void PreAction ()
	{
		if (Target != null)
		{
			clip = Target.GetClip(Key);
		}
		else
		{
			Debug.LogError ("Target is NULL");
		}
	}
	
	protected override void DoActionImpl (InteractionContext context)
	{
		if (clip == null)
		{
			Debug.LogError ("Clip was not found");
			return;
		}
		Target.Play(Key);
	}

	protected override float TimeToComplete {
		get {
			// Unity's implicit bool check also treats destroyed objects as missing.
			if (!(Target && clip))
			{
				return 0;
			}
			return clip.length;
		}
	}
	
	public override string ValidityErrors {
		get {
			string errors = "";
			errors+=base.ValidityErrors;
			if (Target == null) {
				errors += "\n[Target] is NULL.";
			}
			
			if (string.IsNullOrEmpty (Key)) {
				errors += "\n[Key] is NULL or Empty.";
			}
			return errors;
		}
	}
}
