/*
 * Cutscene action that plays a facial clip on layer 1 of the avatar or override animator, and
 * finishes once the clip length has counted down below zero.
 */
using CinemaDirector;
using InteractionSystem.Actions;
using Prototyping;
using UnityEngine;

[CutsceneItem("NPC", "PlayFacialAnimation", CutsceneItemGenre.ActionClip)]
public class ActionPlayNPCFacialAnimation : ActionNPCAnimationBase
{

    private float timer;

    protected override void DoActionImpl(InteractionContext context)
    {
        // IsFinished needs a negative timer, so -1 means done at once; a clip length of zero or
        // less also maps to -1.
        if (animClip == null) { timer = -1; return; }

        if (targetMode == TargetMode.Key) 
        {
            npc.avatar.PlayFacialAnimation(animClip, blendTime);
        }
        else
        {
            PlayFacialAnimation(animClip);
        }

        timer = clipLength > 0 ? clipLength : -1;
    }

    void PlayFacialAnimation(AnimationClip animationClip)
    {
        animatorObject.SwitchAndPlayOverrideAnimation(new AnimatorExtensions.AnimOverrideData(animationClip, "FacialAction",
            "FacialAction", blendTime, 1));
    }

    private void Update()
    {
        // Counting past zero ends the action: for example, 0.02 minus a 0.033 s frame leaves
        // -0.013.
        if (timer > 0)
            timer -= Time.deltaTime;
    }

    public override bool IsFinished
    {
        get
        {
            return timer < 0;
        }
    }
}
