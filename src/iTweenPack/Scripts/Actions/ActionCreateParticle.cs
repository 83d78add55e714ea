/*
 * Instantiates a particle prefab loaded from Resources under Prefabs/Particles by ParticleName,
 * and parents it to Location at its origin.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [CutsceneItem("Particles", "CreateParticle", CutsceneItemGenre.GlobalItem)]
    public class ActionCreateParticle : Action
    {
        public string ParticleName;
        public Transform Location;

        public override string ValidityErrors
        {
            get
            {
                // Each missing field appends a message; an empty result means valid, since IsValid
                // tests for null or empty.
                string msg = "";
                if (Location == null)
                {
                    msg += "[Location] is not assigned\n";
                }
                if (string.IsNullOrEmpty(ParticleName))
                {
                    msg += "[Particle Name] is not assigned to a string value.";
                }
                return msg;
            }
        }

        protected override void DoActionImpl(InteractionContext context)
        {
            GameObject part = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/" + ParticleName)) as GameObject;
            part.transform.parent = Location;
            // Zeroing localPosition after reparenting puts the particle exactly on Location.
            part.transform.localPosition = Vector3.zero;
        }
    }
}
