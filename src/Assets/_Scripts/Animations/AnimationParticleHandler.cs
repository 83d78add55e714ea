/*
 * Plays particle systems from an inspector list by index, for animation events or direct calls.
 * Every play path goes through PlayAtIndex, which warns on keys past the end and logs a null entry
 * only once per component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationParticleHandler : MonoBehaviour
{
    public List<ParticleSystem> Particles;
    /// <summary>
    /// Set after the first null-entry error, so later null hits on any index stay silent.
    /// </summary>
    private bool errorReported;

    public void PlayAtIndex(int key)
    {
        if (key >= this.Particles.Count)
        {
            Debug.LogWarning("Requsted particle system doesn't exist");
        }
        else
        {
            if (this.Particles[key] != null)
            {
                this.Particles[key].Play(true);
            }
            else
            {
                if (this.errorReported)
                    return;
                Debug.LogError("Requsted particle key doesn't exist [" + key + "] on objecty [" + this.name + "]");
                this.errorReported = true;
            }
        }
    }

    public void PlayAll()
    {
        int index = 0;
        while (index < this.Particles.Count)
            this.PlayAtIndex(index++);
    }

    public void Play(AnimationEvent evt)
    {
        this.PlayAtIndex(evt.intParameter);
    }

    public void Stop(AnimationEvent evt)
    {
        this.Particles[evt.intParameter].Stop(true);
    }

    public void PlayRandom()
    {
        // The integer Range excludes its upper bound, so a non-empty list always yields a valid
        // index; an empty list yields 0 and hits the warning.
        this.PlayAtIndex(UnityEngine.Random.Range(0, this.Particles.Count));
    }
}
