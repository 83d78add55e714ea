/*
 * Cutscene action clip that, when run, switches the NPC animator's override animation using the
 * enum value chosen for the clip.
 */
using CinemaDirector;
using InteractionSystem.Actions;

[CutsceneItem("NPC", "SwitchAnimation", CutsceneItemGenre.ActionClip)]
public class ActionSwitchNPCAnim : ActionNPCAnimationBase
{
    public enum AnimClipNames
    {
        Idle,
        Walk,
        Run
    }

    public AnimClipNames animClipName = AnimClipNames.Idle;

    protected override void DoActionImpl(InteractionContext context = null)
    {
        // The enum member's name is passed as the key, so Run sends "Run"; renaming a member
        // changes that string.
        npc.avatar.characterAnim.animator.SwitchOverrideAnimation(animClip, animClipName.ToString());
    }
}
