/*
 * Looks up the scene object named RocketHammertargetVFX each frame until it finds it. It then
 * treats this object's grandparent as the weapon, detaches this object at the weapon's position,
 * moves the VFX under it and hides the weapon. While hideTimer counts down, the weapon follows the
 * VFX root bone. When the timer expires, the weapon's scale and local position are restored and
 * the VFX is destroyed. While the target exists, this object keeps facing it.
 */
using UnityEngine;

public class HideWeaponBehavior : MonoBehaviour {

    public bool foundWeapon;
    public bool foundTarget;
    public float hideTimer = 1.0f;
    public GameObject target;
    public Vector3 Offset;

    public Transform WeaponTransform;
    public GameObject myWeaponVFX;
    public Transform myWeaponVFXRootBone;

    public Vector3 originalPosition;

	// Update is called once per frame
	void Update () {
        if (!target)
        {
            target = GameObject.Find("RocketHammertargetVFX");

            if (target)
            {
                foundTarget = true;

                WeaponTransform = transform.parent;
                if (WeaponTransform && WeaponTransform.parent)
                {
                    WeaponTransform = WeaponTransform.parent;

                    originalPosition = WeaponTransform.localPosition;

                    foundWeapon = true;

                    transform.parent = null;
                    transform.position = WeaponTransform.position;
                    transform.rotation = Quaternion.identity;

                    myWeaponVFX.transform.parent = transform;
                    myWeaponVFX.transform.localPosition = Vector3.zero;
                    myWeaponVFX.transform.localEulerAngles = Vector3.zero;

                    // Zero scale hides the weapon while the VFX stands in for it; the expiry
                    // branch sets the scale back to 1,1,1.
                    WeaponTransform.localScale = Vector3.zero;
                }
            }
        }
        
        if (foundWeapon)
        {
            hideTimer -= Time.deltaTime;
            if (hideTimer <= 0)
            {
                WeaponTransform.localScale = new Vector3(1, 1, 1);
                WeaponTransform.localPosition = originalPosition;

                if (myWeaponVFX) Destroy(myWeaponVFX);
            }
            else
            {
                if (myWeaponVFXRootBone) WeaponTransform.position = myWeaponVFXRootBone.position;
            }
        }

        if (target && foundWeapon)
        {
            transform.LookAt(target.transform);

            // Offset is added once and then zeroed, so a value set later is added again on the
            // following frame.
            if (Offset != Vector3.zero)
            {
                myWeaponVFX.transform.localPosition = myWeaponVFX.transform.localPosition + Offset;
                Offset = Vector3.zero;
            }
        }
	}
}
