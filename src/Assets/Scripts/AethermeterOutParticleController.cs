/*
 * Spawns particles from a prefab as children of this object, each with motion parameters drawn
 * from the Inspector ranges, and tracks them in a list. A shared target point is handed to each
 * new particle at spawn and pushed to every tracked particle by UpdateTarget or
 * SuckParticlesIntoPoint. Awake must run first, since it creates the list.
 */
using System.Collections.Generic;

using UnityEngine;

public class AethermeterOutParticleController : MonoBehaviour
{
    [SerializeField]
    private AetherOutParticle aetherOutParticlePrefab;
    private List<AetherOutParticle> particles;

    [SerializeField]
    private int maxParticleCount;

    [SerializeField]
    private float minInitHeading = 180;
    [SerializeField]
    private float maxInitHeading = 270;
    [SerializeField]
    private float minSpeed = 5;
    [SerializeField]
    private float maxSpeed = 10;
    [SerializeField]
    private float minAngularSpeed = 1;
    [SerializeField]
    private float maxAngularSpeed = 4;
    [SerializeField]
    private float minOscMagnitude = 3;
    [SerializeField]
    private float maxOscMagnitude = 5;
    [SerializeField]
    private float minOscFrequency = 5;
    [SerializeField]
    private float maxOscFrequency = 10;

    /// <summary>
    /// Stays at (0,0) until UpdateTarget or SuckParticlesIntoPoint sets it, so particles spawned
    /// earlier get (0,0) as their target.
    /// </summary>
    private Vector2 target;

    void Awake()
    {
        particles = new List<AetherOutParticle>();
    }

    public void SpawnParticle()
    {
        if (!aetherOutParticlePrefab)
        {
            return;
        }

        if (maxParticleCount > 0)
        {
            if (particles.Count >= maxParticleCount)
            {
                return;
            }
        }

        AetherOutParticle particle = Instantiate(aetherOutParticlePrefab);
        particle.transform.parent = transform;
        particle.transform.Reset();

        float initHeading = Random.Range(minInitHeading, maxInitHeading);
        // Every particle starts at minSpeed; only the maximum speed is random, e.g. ranges 5 and
        // 10 give a start of 5 and a maximum anywhere from 5 to 10.
        float initSpeed = minSpeed;
        // These locals shadow the fields of the same name, so this. is needed to read the
        // Inspector bounds.
        float maxSpeed = Random.Range(minSpeed, this.maxSpeed);
        float maxAngularSpeed = Random.Range(minAngularSpeed, this.maxAngularSpeed);
        float oscMagnitude = Random.Range(minOscMagnitude, maxOscMagnitude);
        float oscFrequency = Random.Range(minOscFrequency, maxOscFrequency);

        // -- setup aether out particle
        particle.Initialize(initSpeed, initHeading,
                            maxSpeed, maxAngularSpeed, oscMagnitude, oscFrequency);

        // -- update aether out particle target
        particle.UpdateTarget(target);

        particles.Add(particle);
    }

    public void UpdateTarget(Vector2 target)
    {
        this.target = target;

        foreach (AetherOutParticle particle in particles)
        {
            particle.UpdateTarget(this.target);
        }
    }

    public void SuckParticlesIntoPoint(Vector2 target)
    {
        this.target = target;

        foreach (AetherOutParticle particle in particles)
        {
            particle.SuckIntoPoint(target);
        }
    }

    public void Reset()
    {
        // Only drops the references: the particle objects remain in the scene but stop receiving
        // target updates, and the count cap is freed.
        particles.Clear();
    }

}
