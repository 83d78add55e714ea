/*
 * Counts timer down from its starting value and, once it reaches zero, asks the assigned trail to
 * stop smoothly over smothDelay.
 */
using UnityEngine;
using Xft;

public class FireTrailBehavior : MonoBehaviour {    
    public float timer = 0.5f;
    public float smothDelay = 0.2f;
    public XWeaponTrail myTrail;

    // Update is called once per frame
    void Update()
    {
        timer -= Time.deltaTime;
        if (timer <= 0 && myTrail)
        {
            myTrail.StopSmoothly(smothDelay);
        }
	}
}
