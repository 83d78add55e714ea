/*
 * Cutscene action that starts a looped action clip on the NPC's avatar or on an animator override.
 * With a positive loopCount it runs for clipLength times loopCount seconds and then stops the loop
 * from IsFinished. With zero or less the clip keeps looping, and the action does not wait for it.
 */
using CinemaDirector;
using InteractionSystem.Actions;
using Prototyping;
using UnityEngine;

[CutsceneItem("NPC", "PlayLoopedActionAnimation", CutsceneItemGenre.ActionClip)]
public class ActionPlayNPCActionAnimationLooped : ActionNPCAnimationBase
{
    /// <summary>
    /// A float, so partial loops are allowed: 2.5 loops of a 2 s clip gives a 5 s timer.
    /// </summary>
    public float loopCount;

    private float timer;

    protected override void DoActionImpl(InteractionContext context)
    {
        if (animClip == null) return;

        if (targetMode == TargetMode.Key) 
        {
            npc.avatar.PlayLoopedActionAnimation(animClip, blendTime);
        }
        else
        {
            PlayLoopedActionAnimation(animClip);
        }

        if (loopCount > 0)
        {
            timer = clipLength * loopCount;
        }

    }

    void PlayLoopedActionAnimation(AnimationClip animationClip)
    {
        animatorObject.SwitchAndPlayOverrideAnimation(new AnimatorExtensions.AnimOverrideData(animationClip,
            "LoopedAction", "Looped Action", blendTime));
    }

    protected override void PreAction()
    {
        // Cleared before base.PreAction, so an endless loop does not hold up the sequence.
        if (loopCount <= 0)
        {
            WaitForActionToFinish = false;
        }

        base.PreAction();
    }

    private void Update()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
    }

    public override bool IsFinished
    {
        get
        {
            // The stop is sent from the getter on the first poll after the timer runs out: through
            // the avatar in Key mode, otherwise with the StopLoopedAction trigger.
            if (timer <= 0 && loopCount > 0)
            {
                if (targetMode == TargetMode.Key)
                {
                    npc.avatar.StopLoopedActionAnimation();
                }
                else
                {
                    animatorObject.SetTrigger("StopLoopedAction");
                }

                return true;
            }

            if (loopCount <= 0)
            {
                return true;
            }
            
            return false;
        }
    }
}
