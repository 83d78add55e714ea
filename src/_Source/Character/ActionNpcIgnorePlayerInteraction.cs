/*
 * Cutscene NPC action that enables or disables the NPC's collider according to IgnoreInteractions
 * and finishes at once. The collider keeps that state after the action ends, unlike the temporary
 * toggle in the banter and walk actions.
 */
using CinemaDirector;
using UnityEngine;

[CutsceneItem("NPC", "ToggleNPCInteractions", CutsceneItemGenre.ActionClip)]
public class ActionNpcIgnorePlayerInteraction : ActionNpcBase
{
    public bool IgnoreInteractions;

    private Collider npcCollider;

    protected override void DoActionImpl(InteractionContext context)
    {
        npcCollider = npc.GetComponent<Collider>();
        
        if (IgnoreInteractions)
        {
            if(npcCollider != null)
                npcCollider.enabled = false;
        }
        else
        {
            if (npcCollider != null)
                npcCollider.enabled = true;
        }
        
    }

    public override bool IsFinished { get { return true; } }
}
