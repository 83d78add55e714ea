/*
 * Looks up a prop by name in the current room and moves it and its direct children onto the named
 * layer. Deeper descendants keep their layers, and a prop that isn't found is ignored.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;
using InteractionSystem.Manager;

[System.Serializable]
[CutsceneItemAttribute("Props", "ActionChangeLayer", CutsceneItemGenre.ActionItem)]
public class ActionChangeLayer:global::InteractionSystem.Actions.Action {

    public string propName;
    public string layerName;

    protected override void DoActionImpl (InteractionContext context)
    {
        var theRoom = Singleton<GameCore>.Instance.CurrentRoomObject as ExplorableRoomLogic;

        Prop theProp = theRoom.FindProp(propName);

        if ( theProp != null )
        {
            theProp.gameObject.layer = LayerMask.NameToLayer(layerName);
            // Iterating a Transform yields only its immediate children.
            foreach ( Transform child in theProp.gameObject.transform )
            {
                child.gameObject.layer = LayerMask.NameToLayer(layerName);
            }
        }
    }
}
