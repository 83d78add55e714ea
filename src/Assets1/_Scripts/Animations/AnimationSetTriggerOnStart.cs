using System;
using UnityEngine;

public class AnimationSetTriggerOnStart : MonoBehaviour
{
    public string triggerName = "";
    public Animator anim;

    private void Start()
    {
        if ((UnityEngine.Object) this.anim == (UnityEngine.Object) null)
            this.anim = this.GetComponent<Animator>();
        this.anim.SetTrigger(this.triggerName);
    }
}
