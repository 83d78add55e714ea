using UnityEngine;

// The room scene's ground object, referenced by ExplorableRoomLogic.roomTerrain.
public class RoomTerrain : MonoBehaviour
{
}
