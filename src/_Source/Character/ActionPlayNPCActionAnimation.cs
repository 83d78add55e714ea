/*
 * Cutscene action that plays a one-shot action clip on the NPC's avatar or on an animator
 * override. Update then counts the clip length down, and IsFinished reports done when it reaches
 * zero.
 */
using System;
using CinemaDirector;
using InteractionSystem.Actions;
using Prototyping;
using UnityEngine;

[CutsceneItem("NPC", "PlayActionAnimation", CutsceneItemGenre.ActionClip)]
public class ActionPlayNPCActionAnimation : ActionNPCAnimationBase
{

    private float timer;

    protected override void DoActionImpl(InteractionContext context)
    {
        // Without a clip the timer is not set; on a first run it is 0, so IsFinished is true at
        // once.
        if (animClip == null) return;

        if (targetMode == TargetMode.Key)
        {
            npc.avatar.PlayActionAnimation(animClip, blendTime);
        }
        else
        {
            PlayActionAnimation(animClip);
        }

        // For example, a 1.5 s clip keeps the action running for about 1.5 s of frame time.
        timer = clipLength;
    }

    void PlayActionAnimation(AnimationClip animationClip)
    {
        animatorObject.SwitchAndPlayOverrideAnimation(new AnimatorExtensions.AnimOverrideData(animationClip, "Action",
            "Action", blendTime, 0));
    }

    private void Update()
    {
        if(timer > 0)
        {
            timer -= Time.deltaTime;
        }
    }

    public override bool IsFinished
    {
        get
        {
            return timer <= 0;
        }
    }
}
