/*
 * Fires triggerName once on Start, on the assigned Animator, or on the one on this object if none
 * is assigned.
 */
using System;
using UnityEngine;

public class AnimationSetTriggerOnStart : MonoBehaviour
{
    public string triggerName = "";
    public Animator anim;

    private void Start()
    {
        if (this.anim == null)
            this.anim = this.GetComponent<Animator>();
        this.anim.SetTrigger(this.triggerName);
    }
}
