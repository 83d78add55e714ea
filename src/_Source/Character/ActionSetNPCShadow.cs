/*
 * NPC action that shows or hides the renderer of a child named Shadow_Quad found anywhere under
 * the NPC, and logs when there is none.
 */
using InteractionSystem.Actions;
using Prototyping;
using UnityEngine;
using CinemaDirector;

public class ActionSetNPCShadow : ActionNpcBase
{
    public bool Value;

    protected override void DoActionImpl(InteractionContext context)
    {
        var shadow = npc.transform.FindChildRecursively("Shadow_Quad");
        if (shadow) shadow.gameObject.GetComponent<Renderer>().enabled = Value;

        else Debug.Log("No shadow found on " + npc.name);
    }

}
