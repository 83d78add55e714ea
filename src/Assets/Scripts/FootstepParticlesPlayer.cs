/*
 * Plays a burst from every child particle system by activating them, then deactivates them all
 * once the longest one should be done. Start collects and hides the systems. Play cancels any
 * pending disable first, so an earlier timer cannot cut the new burst short.
 */
using System.Collections;
using UnityEngine;

public class FootstepParticlesPlayer : MonoBehaviour
{
    private ParticleSystem[] particles;
    private Coroutine disableCoroutine;

    void Start()
    {
        particles = GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < particles.Length; ++i)
        {
            particles[i].gameObject.SetActive(false);
        }
    }

    public void Play()
    {
        Stop();

        float maxDuration = 0.0f;
        for (int i = 0; i < particles.Length; ++i)
        {
            particles[i].gameObject.SetActive(true);
            // The wait is the largest startLifetime plus duration; for example, 0.5+1 and 1+0.2
            // give 1.5 seconds.
            maxDuration = (particles[i].startLifetime + particles[i].duration) > maxDuration ?
                (particles[i].startLifetime + particles[i].duration) : maxDuration;
        }

        disableCoroutine = StartCoroutine(DisableWhenFinished(maxDuration));
    }

    public void Stop()
    {
        if (disableCoroutine != null)
        {
            StopCoroutine(disableCoroutine);
        }

        for (int i = 0; i < particles.Length; ++i)
        {
            particles[i].gameObject.SetActive(false);
        }
    }

    private IEnumerator DisableWhenFinished(float duration)
    {
        yield return new WaitForSeconds(duration);

        for (int i = 0; i < particles.Length; ++i)
        {
            particles[i].gameObject.SetActive(false);
        }
    }
}
