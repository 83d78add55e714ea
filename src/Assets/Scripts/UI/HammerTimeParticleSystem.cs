/*
 * Wraps a particle system with two fixed emission rates, 35 while raised and 3 at rest, and on
 * start can move it to the Foreground sorting layer.
 */
using UnityEngine;

public class HammerTimeParticleSystem : MonoBehaviour
{
    public bool setToForeground = false;

    void Start()
    {
        if (setToForeground)
        {
            SetToForeground();
        }

        Init();
    }

    public void Init()
    {
        // Pre-simulating a random 0 to 10 seconds starts each instance at a different point in its
        // cycle.
        float timeToSimulate = Random.Range(0f, 10f);

        this.GetComponent<ParticleSystem>().Simulate(timeToSimulate);
        this.GetComponent<ParticleSystem>().Play();
    }

    public void IncreaseEmissionRate()
    {
        this.GetComponent<ParticleSystem>().emissionRate = 35;
    }

    public void ReturnEmissionRate()
    {
        this.GetComponent<ParticleSystem>().emissionRate = 3;
    }

    void SetToForeground()
    {
        (this.GetComponent<ParticleSystem>()).GetComponent<Renderer>().sortingLayerName = "Foreground";
    }
}
