/*
 * Pushes the Rigidbody of the Prop found by NGUITools.FindInParents from this transform with one
 * AddForce call of (AmountX, AmountY, AmountZ) in the default force mode. With no Prop or no
 * Rigidbody it does nothing.
 */
using System;
using UnityEngine;
using InteractionSystem.Actions;

[System.Serializable]
[CinemaDirector.CutsceneItemAttribute("Props", "ActionApplyForce", CinemaDirector.CutsceneItemGenre.ActionItem)]
public class ActionApplyForce:global::InteractionSystem.Actions.Action
{
    public float AmountX = 0f;
    public float AmountY = 0f;
    public float AmountZ = 0f;

    protected override void DoActionImpl (InteractionContext context)
    {
        Prop prop = NGUITools.FindInParents<Prop>(transform);

        if ( prop == null )
        {
            return;
        }

        Rigidbody rb = prop.GetComponent<Rigidbody>();
        if ( rb != null )
        {
            rb.AddForce(new Vector3(AmountX , AmountY , AmountZ));
        }
    }
}
