/*
 * Describes one move into an explorable room: the room key, the server room name, the config key,
 * flags for instanced rooms and for leaving a battle, and a spawn target. ServerRoomName and
 * RoomConfigKey fall back to RoomKey when their override is null or empty. Mode says whether
 * SpawnPointKey or SpawnPosition picks the spawn.
 */
using UnityEngine;

namespace Transition
{
	public class ExplorableRoomTransitionData
	{
		public enum SpawnMode
		{
			PointKey,
			Position
		}

		public SpawnMode Mode { get; set; }

		public readonly string RoomKey;
		public readonly string ServerRoomName;
		public readonly bool IsLeavingBattleRoom;
		public readonly bool IsInstance;
		public readonly string RoomConfigKey;

		public string SpawnPointKey { get; private set; }

		public Vector3 SpawnPosition { get; private set; }

		ExplorableRoomTransitionData(string roomKey, bool isInstance, bool isLeavingBattleRoom, string serverRoomNameOverride, string roomConfigKeyOverride)
		{
			RoomKey = roomKey;
			// For example, roomKey "A" with a null or empty override gives ServerRoomName "A".
			ServerRoomName = string.IsNullOrEmpty(serverRoomNameOverride) ? RoomKey : serverRoomNameOverride;
			RoomConfigKey = string.IsNullOrEmpty(roomConfigKeyOverride) ? RoomKey : roomConfigKeyOverride;
			IsInstance = isInstance;
			IsLeavingBattleRoom = isLeavingBattleRoom;
		}

		public ExplorableRoomTransitionData(string roomKey, string spawnPointKey, bool isInstance, bool isLeavingBattleRoom,
			string serverRoomNameOverride = null, string roomConfigKeyOverride = null)
			: this(roomKey, isInstance, isLeavingBattleRoom, serverRoomNameOverride, roomConfigKeyOverride)
		{
			Mode = SpawnMode.PointKey;
			SpawnPointKey = spawnPointKey;
		}

		public ExplorableRoomTransitionData(string roomKey, Vector3 spawnPosition, bool isInstance, bool isLeavingBattleRoom,
			string serverRoomNameOverride = null, string roomConfigKeyOverride = null)
			: this(roomKey, isInstance, isLeavingBattleRoom, serverRoomNameOverride, roomConfigKeyOverride)
		{
			Mode = SpawnMode.Position;
			SpawnPosition = spawnPosition;
		}

		/// <summary>
		/// Both spawn values are stored, but Mode is PointKey, so Mode selects the key rather than
		/// the position.
		/// </summary>
		public ExplorableRoomTransitionData(string roomKey, string spawnPointKey, Vector3 spawnPosition, bool isInstance, bool isLeavingBattleRoom,
			string serverRoomNameOverride = null, string roomConfigKeyOverride = null)
			: this(roomKey, isInstance, isLeavingBattleRoom, serverRoomNameOverride, roomConfigKeyOverride)
		{
			Mode = SpawnMode.PointKey;
			SpawnPointKey = spawnPointKey;
			SpawnPosition = spawnPosition;
		}

		public ExplorableRoomTransitionData Copy()
		{
			// The already resolved ServerRoomName and RoomConfigKey are passed as overrides, so
			// the copy keeps them; the initializer can set the private setters because it is
			// inside the class.
			return new ExplorableRoomTransitionData(RoomKey, IsInstance, IsLeavingBattleRoom, ServerRoomName, RoomConfigKey)
			{
				Mode = Mode,
				SpawnPointKey = SpawnPointKey,
				SpawnPosition = SpawnPosition
			};
		}

		public override string ToString()
		{
			// Mode, SpawnPosition and IsInstance are not included.
			return string.Format("{0} [configKey={1}, key={2}, name={3}, spawn={4}, leavingBattle={5}]",
				GetType().Name,
				RoomConfigKey,
				RoomKey,
				ServerRoomName,
				SpawnPointKey,
				IsLeavingBattleRoom);
		}

		/// <summary>
		/// Switches to position mode; SpawnPointKey keeps its old value.
		/// </summary>
		public void SetSpawnPosition(Vector3 position)
		{
			Mode = SpawnMode.Position;
			SpawnPosition = position;
		}
	}
}
