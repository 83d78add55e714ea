/*
 * On the first frame that has a parent, it takes this object's grandparent as the weapon and
 * records its angles. From then on it sets the weapon's local Euler angles to localRotationOffset
 * every frame.
 */
using UnityEngine;

public class OffHandWeaponFix : MonoBehaviour {
    public Vector3 localRotationOffset;
    public Vector3 startingLocalRotation;

    public Transform myWeapon;

    void Update()
    {
        if (!myWeapon)
        {
            myWeapon = transform.parent;

            if (myWeapon)
            {
                myWeapon = myWeapon.parent;
                startingLocalRotation = myWeapon.localEulerAngles;
            }
        }

        if (myWeapon)
        {
            myWeapon.localEulerAngles = localRotationOffset;
        }
    }
}
