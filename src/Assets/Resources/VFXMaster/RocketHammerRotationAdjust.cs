/*
 * Tilts a weapon about its local z axis on a timed schedule. The weapon is this object's
 * grandparent, found lazily, and its z angle at that moment is saved as rotationStart. Between
 * reverseRotationTimer and resetRotationTimer, the offset grows at rotationSpeed degrees per
 * second up to maximumRotation. After resetRotationTimer, it shrinks back toward zero.
 */
using UnityEngine;

public class RocketHammerRotationAdjust : MonoBehaviour {
    public float timer = 0.0f;
    public float reverseRotationTimer = 0.0f;
    public float resetRotationTimer = 0.0f;
    public float maximumRotation = 90;
    public float rotationSpeed = 180;

    public float rotationStart;
    public float rotationOffset;
    public Transform myWeapon;

	// Update is called once per frame
	void LateUpdate () {
        if (!myWeapon)
        {
            myWeapon = transform.parent;

            if (myWeapon)
            {
                myWeapon = myWeapon.parent;
                rotationStart = myWeapon.localEulerAngles.z;
            }
        }

	    if (myWeapon)
        {
            timer += Time.deltaTime;

            // Example: at the default 180 degrees per second, the 90 degree cap is reached after
            // half a second.
            if (timer >= reverseRotationTimer && timer < resetRotationTimer)
            {
                rotationOffset += Time.deltaTime * rotationSpeed;
                if (rotationOffset > maximumRotation) rotationOffset = maximumRotation;
            }
            
            if ( timer > resetRotationTimer )
            {
                rotationOffset -= Time.deltaTime * rotationSpeed;
                if (rotationOffset < 0) rotationOffset = 0;
            }

            myWeapon.localEulerAngles = new Vector3(myWeapon.localEulerAngles.x, myWeapon.localEulerAngles.y, rotationStart - rotationOffset);
        }
	}
}
