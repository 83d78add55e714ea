/*
 * Asks the CommandManager to switch a prop, addressed as "room.prop", to stateName, so an action
 * can change a prop other than its own, including one in another room. ValidityErrors flags an
 * empty state name or prop name.
 */
using UnityEngine;
using CinemaDirector;
using System.Linq;
using InteractionSystem.Actions;
using InteractionSystem.Manager;
using System.Text;

[System.Serializable]
[CutsceneItemAttribute("Props", "ChangeOtherState", CutsceneItemGenre.ActionItem)]
public class ActionChangeOtherState : global::InteractionSystem.Actions.Action
{
    public string propName;
    public string stateName;
    public string roomName;

    protected override void DoActionImpl(InteractionContext context)
    {
        CommandManager.Instance.ChangePropState(ConstructPropPath(), stateName);
    }

    private string ConstructPropPath()
    {
        // An empty roomName is replaced by the current room's key and kept in the field, so later
        // runs reuse that first room.
        if (roomName == "")
        {
            roomName = ExplorableRoomLogic.instance.RoomConfigKey;
        }

        var sb = new StringBuilder();
        // For example, roomName "Hall" and propName "Door" give "Hall.Door".
        sb.Append(roomName).Append(".").Append(propName);
        return sb.ToString();
    }

    public override string ValidityErrors
    {
        get
        {
            var errors = "";

            // Base stuff.
            errors += base.ValidityErrors;

            if (string.IsNullOrEmpty(stateName))
            {
                errors += "\n[State Name] is NULL or Empty.";
            }

            if (string.IsNullOrEmpty(propName))
            {
                errors += "\n[Prop Name] is NULL or Empty.";
            }

            return errors;
        }
    }
}
