/*
 * Sets a prop, addressed as "room.prop", active or inactive through PropManager, then reports
 * completion by checking the live prop in the current room. Props in other rooms count as finished
 * at once. ValidityErrors only checks the prop name.
 */
using UnityEngine;
using CinemaDirector;
using System.Linq;
using InteractionSystem.Actions;
using InteractionSystem.Manager;
using InteractionSystem;
using System.Text;

[System.Serializable]
[CutsceneItemAttribute("Props", "ChangePropActive", CutsceneItemGenre.ActionItem)]
public class ActionChangePropActive:global::InteractionSystem.Actions.Action
{
	public bool isActive = true;
	
	public string propName;
	public string roomName;
	
	protected override void DoActionImpl (InteractionContext context) {
		Debug.Log("Action: Setting prop " + propName + " to " + ( isActive ? "active" : "inactive") );
		PropManager.Instance.UpdateProp(ConstructPropPath(), isActive);
	}

	public override bool IsFinished {
		get {
			var theRoom = Singleton<GameCore>.Instance.CurrentRoomObject as ExplorableRoomLogic;

            // ConstructPropPath has already filled in roomName if it was empty, so after
            // DoActionImpl an empty setting compares as the current room.
            if (roomName == theRoom.RoomConfigKey)
            {
                Prop prop = theRoom.FindProp(propName);
                // Activating waits until the prop exists and is active; deactivating also accepts
                // a prop that cannot be found.
                if (isActive)
                {
                    if (prop == null) return false;
                    return prop.isActive;
                }
                else
                {
                    if (prop == null) return true;
                    return !prop.isActive;
                }
			}
			return true;
		}
	}

	private string ConstructPropPath()
    {
        // An empty roomName becomes the current room's key and stays stored in the field.
        if (roomName == "")
        {
            roomName = ExplorableRoomLogic.instance.RoomConfigKey;
        }

        var sb = new StringBuilder();
        sb.Append(roomName).Append(".").Append(propName);
		string val =sb.ToString();
        Debug.Log("******* "+val);
        return val;
    }

    public override string ValidityErrors
    {
        get
        {
            var errors = "";

            // Base stuff.
            errors += base.ValidityErrors;
		
            if (string.IsNullOrEmpty(propName))
            {
                errors += "\n[Prop Name] is NULL or Empty.";
            }

            return errors;
        }
    }
}
