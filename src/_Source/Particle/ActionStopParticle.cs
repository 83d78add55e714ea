/*
 * Cutscene action that stops the assigned particle system; an unassigned ParticleSystem is
 * reported as a validity error.
 */
using CinemaDirector;
using InteractionSystem;
using UnityEngine;
using InteractionSystem.Actions;

[CutsceneItem("Particles", "PlayParticle", CutsceneItemGenre.ActionClip)]
public class ActionStopParticle : Action
{
    public ParticleSystem Particles;

    public override string ValidityErrors
    {
        get
        {
            var errors = "";
            
            if(Particles == null)
                errors += "[Particles] is not assigned";
            
            return errors;
        }
    }

    protected override void DoActionImpl(InteractionContext context)
    {
        // Stop is called on the system directly, so Particles must be assigned.
        Particles.Stop();
    }
}
