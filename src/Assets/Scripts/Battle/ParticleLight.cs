/*
 * Switches the required Light off at start, turns it on after delay seconds, then off again after
 * duration more seconds, once per object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof (Light))]
public class ParticleLight : MonoBehaviour
{
    Light light;
    public float delay;
    public float duration;

    IEnumerator Start()
    {
        light = GetComponent<Light>();
        light.enabled = false;

        yield return new WaitForSeconds(delay);
        light.enabled = true;

        yield return new WaitForSeconds(duration);
        light.enabled = false;
    }
}
