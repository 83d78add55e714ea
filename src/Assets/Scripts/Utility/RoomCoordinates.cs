using UnityEngine;
using InteractionSystem;

/// <summary>
/// Represents a way for us to save/reload from a saved location.
/// </summary>
public class RoomCoordinates
{
    /// <summary>
    /// The name of this room via SFS
    /// </summary>
    public string RoomName;

    /// <summary>
    /// Not checked anywhere in this class; any field may be null.
    /// </summary>
    public string ConfigRoomKey;

    /// <summary>
    /// Arbitrary field. Room name, or a random GUID.
    /// </summary>
    public string InstanceKey;

    /// <summary>
    /// Where in the scene this room is
    /// </summary>
    public Vector3 Position;
}
