using UnityEngine;

public class LightFlicker : MonoBehaviour
{
    public float minIntensity;
    public float maxIntensity = 5.0f;

    private float random;

    // Use this for initialization
    void Start()
    {
        // A random row of Perlin noise per light, so lights do not flicker in step.
        random = Random.Range(0.0f, 65535.0f);
    }

    // Update is called once per frame
    void Update()
    {
        float noise = Mathf.PerlinNoise(random, Time.time * 5);

        GetComponent<Light>().intensity = Mathf.Lerp(minIntensity, maxIntensity, noise);
    }
}
