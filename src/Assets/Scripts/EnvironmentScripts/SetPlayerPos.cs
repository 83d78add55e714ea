/*
 * Every frame, feeds the local player's avatar world position to this object's material shader as
 * _PlayerPos.
 */
using UnityEngine;

public class SetPlayerPos : MonoBehaviour
{
    private Transform playerPos;

    private void OnAwake()
    {
        if (ExplorableRoomLogic.instance.localPlayer == null) return;

        Transform playerPos = ExplorableRoomLogic.instance.localPlayer.avatar.transform;
    }

    void Update()
    {
        if (ExplorableRoomLogic.instance.localPlayer == null) return;

        Transform playerPos = ExplorableRoomLogic.instance.localPlayer.avatar.transform;
        // Reading .material gives this renderer its own material copy, so only this object
        // receives the value.
        GetComponent<Renderer>().material.SetVector("_PlayerPos", playerPos.position);
    }
}
