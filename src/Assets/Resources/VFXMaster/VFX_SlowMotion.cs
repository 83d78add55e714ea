/*
 * Lowers the global Time.timeScale by timeVariationSpeed per second until it reaches minTimeScale.
 * It then brings the scale back to 1, either at once or at the same rate, and destroys its
 * GameObject when the scale is back at 1. Time.timeScale is global, so every time-scaled system
 * slows while this runs.
 */
using UnityEngine;

public class VFX_SlowMotion : MonoBehaviour {
    public bool instantReturn = true;
    public bool returnToNormal = false;
    public float timescale = 1f;
    public float timeVariationSpeed = 2;
    public float minTimeScale = 0.33f;

    void Start()
    {

    }
	
	// Update is called once per frame
	void Update () {
        if ( returnToNormal == false )
        {
            timescale -= Time.deltaTime * timeVariationSpeed;
            if ( timescale < minTimeScale)
            {
                timescale = minTimeScale;
                returnToNormal = true;
            }
        }
        else if ( instantReturn )
        {
            timescale = 1.0f;
        }
        else
        {
            timescale += Time.deltaTime * timeVariationSpeed;
            if ( timescale >= 1.0f ) timescale = 1.0f;
        }

        Time.timeScale = timescale;

        if ( returnToNormal && timescale >= 1.0f)
        {
            Destroy(gameObject);
            return;
        }
    }
}
