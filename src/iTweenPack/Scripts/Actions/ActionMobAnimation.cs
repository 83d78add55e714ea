/*
 * Fires Trigger as an animation on Mob's avatar when the action runs.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("Mobs", "MobAnimation", CutsceneItemGenre.GlobalItem)]
    public class ActionMobAnimation : Action
    {
        public Mob Mob;
        public string Trigger;

        protected override void DoActionImpl(InteractionContext context)
        {
            Mob.avatar.PlayAnimation(Trigger, false);
        }
    }
}
