/*
 * Finds RoomInfo objects in the open scene and keys them by the prefix taken from their object
 * names.
 */
using System.Collections.Generic;
using UnityEngine;

// Names the room a scene holds (roomID); one per room-config prefix, on a root object named "<prefix>RoomInfo".
public class RoomInfo : MonoBehaviour
{
	const string NameSuffix = "RoomInfo";

	public string roomID;

	public static RoomInfo FindInCurrentScene(string prefix = null)
	{
		RoomInfo found;
		return FindAllInCurrentScene().TryGetValue(prefix ?? "", out found) ? found : null;
	}

	public static Dictionary<string, RoomInfo> FindAllInCurrentScene()
	{
		var rooms = new Dictionary<string, RoomInfo>();
		foreach (RoomInfo info in FindObjectsOfType<RoomInfo>())
		{
			string name = info.name;
			// An object named "CaveRoomInfo" maps to "Cave", and a name without the suffix maps to
			// the empty prefix; the first object found for a prefix wins.
			string prefix = name.EndsWith(NameSuffix) ? name.Substring(0, name.Length - NameSuffix.Length) : "";
			if (!rooms.ContainsKey(prefix))
				rooms[prefix] = info;
		}
		return rooms;
	}

	public static RoomInfo AddToScene()
	{
		// Named with the bare suffix, so it is found under the empty prefix.
		return new GameObject(NameSuffix).AddComponent<RoomInfo>();
	}
}
