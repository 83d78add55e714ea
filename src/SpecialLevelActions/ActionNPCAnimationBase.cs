/*
 * Holds shared settings for NPC animation actions: an animator found by key or assigned directly,
 * a clip, a blend time and a clip length.
 */
using InteractionSystem.Actions;
using UnityEngine;
using CinemaDirector;

public class ActionNPCAnimationBase : ActionNpcBase
{
	public enum TargetMode {Key, Direct}
	[HideInInspector]
	public Animator animatorObject;
	[HideInInspector]
	public TargetMode targetMode;
	public AnimationClip animClip;
	public float blendTime;
	public float clipLength;

	public override string ValidityErrors
	{
		get {
			string strErr = "";
			// Direct mode checks only the animator and skips the base NPC checks. Key mode uses
			// the base checks. Both modes report a missing clip.
			if (targetMode == TargetMode.Direct){
				if(animatorObject == null)
					strErr += "[Animator Object] is not assigned.\n";
			}else{
				strErr += base.ValidityErrors;
			}
			if(animClip == null)
				strErr += "[Anim Clip] is not assigned";
			return strErr;
		}
	}
}
