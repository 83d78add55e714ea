/*
 * Resets an NPC's facial animation. Key mode goes through the NPC's avatar, and Direct mode
 * cross-fades an assigned animator.
 */
using InteractionSystem.Actions;
using UnityEngine;
using CinemaDirector;

/// <summary>
/// Resets the facial animation to neutral
/// </summary>
[CutsceneItem("NPC", "ResetFacialAnimation", CutsceneItemGenre.GlobalItem)]
public class ActionNPCResetFacialAnim : ActionNpcBase
{
	public Animator animatorObject;
	public enum TargetMode {Key, Direct}
	public TargetMode targetMode;
	protected override void DoActionImpl(InteractionContext context)
	{
		if(targetMode == TargetMode.Key){
			npc.avatar.ResetFacialAnimation();
		}else{
			ResetFacialAnimation();
		}
	}

	private void ResetFacialAnimation(){
		// Cross-fades instantly to the state named Neutral on animator layer 1.
		animatorObject.CrossFade("Neutral",0.0f,1);
	}

}
