using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pulls every particle of the system to this object's position after a delay, then stops the
/// system and sets FinishedAttracting.
/// </summary>
public class ParticleAttractor : MonoBehaviour
{
	
    [SerializeField] private ParticleSystem system = null;
    [SerializeField] private float attractDelay = 0.0f; // delay before pulling back particles
    [SerializeField] private float attractSpeed = 2.0f;
    [SerializeField] private float randomStartTimeOffset = 0.1f; // applies a random offset to a collection of particles being attracted
    [SerializeField] private int numParticleGroups = 10; // split the particles into groups, works with above so that there are only some collection of particles are simultaneously being attracted
	
    private ParticleSystem.Particle[] particles;
    private int[] particleToGroup;
    private float[] particleGroupAttractStartTime;
    private bool isAttracting;
    private int numDeadParticles;

    // messageless way for an external script to monitor, when the attracting is done
    public bool FinishedAttracting
    {
        get;
        private set;
    }
	
    private void Start()
    {
        isAttracting = false;
        numDeadParticles = 0;
        FinishedAttracting = false;
        if(system == null)
        {
            return;
        }
        // With no system assigned, attraction never starts and FinishedAttracting stays false.
        StartCoroutine(WaitToAttract());
    }
	
    private void Update()
    {
        if(!isAttracting)
        {
            return;
        }
        Transform t = transform;
        system.GetParticles(particles);
        int groupIndex;
        float groupStartTime;
        float currentTime = Time.time;
        float percentage;
        for(int i = 0; i < particles.Length; i++)
        {
            // don't try to attract dead particles
            if(particles[i].remainingLifetime == 0.0f)
            {
                continue;
            }
            // let any particles within group wait a certain amount before getting sucked back in
            groupIndex = particleToGroup[i];
            groupStartTime = particleGroupAttractStartTime[groupIndex];
            if(currentTime < groupStartTime)
            {
                continue;
            }
            // Grows from 0 to 1 over 1/attractSpeed seconds after the group starts; with
            // attractSpeed 2, a particle 0.25 s in moves half its remaining way this frame.
            percentage = Mathf.SmoothStep(0.0f, 1.0f, (currentTime - groupStartTime) * attractSpeed);
            particles[i].position = Vector3.Lerp(particles[i].position, t.position, percentage);
			
            // stop particle once it's in range of the attractor target
            if((particles[i].position - t.position).magnitude <= 0.1f)
            {
                // Kills the particle; once the count reaches the array length, the system is
                // stopped below.
                particles[i].remainingLifetime = 0.0f;
                ++numDeadParticles;
            }
        }
        system.SetParticles(particles, particles.Length);
        if(numDeadParticles >= particles.Length)
        {
            system.Stop();
            isAttracting = false;
            FinishedAttracting = true;
        }
    }
	
    private IEnumerator WaitToAttract()
    {
        yield return new WaitForSeconds(attractDelay);
        // Sized from the particle count after the delay; only these particles are tracked and
        // counted.
        particles = new ParticleSystem.Particle[system.particleCount];
        system.GetParticles(particles);
        particleToGroup = new int[particles.Length];
        // each particle is assigned a random group, not evenly distributed
	    // may mean some particles are attracted sooner than expected due to randomness
        for(int i = 0; i < particleToGroup.Length; i++)
        {
            // Integer Range excludes the upper bound, so every value is a valid group index.
            particleToGroup[i] = Random.Range(0, numParticleGroups);
        }
		
        float currentTime = Time.time;
        particleGroupAttractStartTime = new float[numParticleGroups];

	    // assign start delay time, each group has a time before they're attracted back
        for(int i = 0; i < particleGroupAttractStartTime.Length; i++)
        {
            particleGroupAttractStartTime[i] = Random.Range(0.0f, randomStartTimeOffset) + currentTime;
        }
        isAttracting = true;
		
        // stops all new particles from spawning
        system.emissionRate = 0.0f;
    }
}
