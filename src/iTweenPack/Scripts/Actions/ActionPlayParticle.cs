/*
 * Plays the assigned ParticleSystem when the action runs. ValidityErrors reports an unassigned
 * Particles field, and an empty message means valid.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("Particles", "PlayParticle", CutsceneItemGenre.GlobalItem)]
    public class ActionPlayParticle : Action
    {
        public ParticleSystem Particles;
        public override string ValidityErrors
        {
            get
            {
                string msg = "";
                if (Particles == null)
                {
                    msg += "[Particles] is not assigned";
                }
                return msg;
            }
        }

        protected override void DoActionImpl(InteractionContext context)
        {
            Particles.Play();
        }
    }
}
