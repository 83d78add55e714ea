/*
 * Enters the default room and checks the lever's starting "On" state and the local player's spawn
 * at x 3, z -2. It then adds, moves and removes a server-side user, and waits for a matching
 * RemotePlayer to appear, follow the new position and vanish. Remote returns the RemotePlayer
 * whose user has the given name, or null, so the same lookup serves for arrival and for removal.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class J07_ExplorableRoomTests : EngineTest
{
    static RemotePlayer Remote(string name) =>
        Object.FindObjectsOfType<RemotePlayer>().FirstOrDefault(p => p.user != null && p.user.Name == name);

    [Fact]
    public void J07_RoomBuildsPropsPlacesThePlayerAndKeepsRemotePlayersInStep()
    {
        RoomHost.EnterDefaultRoom();
        ExplorableRoomLogic room = ExplorableRoomLogic.instance;

        Assert.Equal("On", room.FindProp("NML_Workshop_Lever").stateMachine.CurrentState.StateName);
        // Only x and z are compared, so the player's height plays no part.
        Assert.Equal(new Vector2(3, -2), new Vector2(room.localPlayer.position.x, room.localPlayer.position.z));

        // ann joins and, her room loaded, sets her spawn position as her client does
        GameServerStandIn.AddUser("ann", "NML_Workshop");
        GameServerStandIn.SetUserVariables("ann", new Dictionary<string, object> { { "spawnPointSet", true }, { "x", 4.0 }, { "y", 0.0 }, { "z", 1.0 } });
        GameBoot.RunUntil(() => Remote("ann") != null, 5f);
        Assert.Equal(4f, Remote("ann").position.x, 2);

        GameServerStandIn.SetUserVariables("ann", new Dictionary<string, object> { { "x", 1.0 }, { "y", 0.0 }, { "z", 5.0 } });
        // The new position only has to come within half a unit of (1, 0, 5) within five seconds,
        // so the update need be neither exact nor immediate.
        GameBoot.RunUntil(() => Vector3.Distance(Remote("ann").position, new Vector3(1, 0, 5)) < 0.5f, 5f);

        GameServerStandIn.RemoveUser("ann");
        GameBoot.RunUntil(() => Remote("ann") == null, 5f);
    }
}
