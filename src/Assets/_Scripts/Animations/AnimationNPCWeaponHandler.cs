/*
 * Animation events toggle weapon objects on and off by list index, taken from the event's
 * intParameter.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationNPCWeaponHandler : MonoBehaviour
{
    public List<GameObject> Weapons;

    public void TurnOnWeapon(AnimationEvent evt)
    {
        this.Weapons[evt.intParameter].SetActive(true);
    }

    public void TurnOffWeapon(AnimationEvent evt)
    {
        this.Weapons[evt.intParameter].SetActive(false);
    }
}
