/*
 * Deactivates the Prop this action sits under by passing its propKey and false to the room's
 * ChangePropActive, without destroying any GameObject itself. With no Prop in the parents it does
 * nothing.
 */
using UnityEngine;
using InteractionSystem;
using InteractionSystem.Actions;
using CinemaDirector;
using CutsceneItemAttribute = CinemaDirector.CutsceneItemAttribute;

[System.Serializable]
[CutsceneItemAttribute("Props", "DestroySelf", CutsceneItemGenre.ActionItem)]
public class ActionDestroySelf : global::InteractionSystem.Actions.Action
{
    protected override void DoActionImpl(InteractionContext context)
    {
        Prop prop = NGUITools.FindInParents<Prop>(transform);

        if (prop == null)
        {
            return;
        }

        ExplorableRoomLogic.instance.ChangePropActive(prop.propKey, false);
    }
}
