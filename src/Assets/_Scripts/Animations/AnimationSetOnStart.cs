/*
 * On Start, cross-fades the attached Animator into stateName over crossFade seconds. It does so on
 * every layer when layer is −1, otherwise only on the matching layer, and does nothing without an
 * Animator.
 */
using System;
using UnityEngine;

public class AnimationSetOnStart : MonoBehaviour
{
    public string stateName = "";
    public int layer = -1;
    public float crossFade;

    private void Start()
    {
        Animator component = this.GetComponent<Animator>();
        if (component == null)
            return;
        for (int layerIndex = 0; layerIndex < component.layerCount; ++layerIndex)
        {
            if (this.layer == -1 || this.layer == layerIndex)
                component.CrossFade(this.stateName, this.crossFade, layerIndex);
        }
    }
}
