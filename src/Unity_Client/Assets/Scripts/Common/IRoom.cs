/*
 * Contract for a room: identity and readiness properties, handlers for SmartFox (Sfs2X) server
 * events, and control of the player lock.
 */
using Sfs2X.Core;

public interface IRoom
{
	bool SupressSideQuests { get; }
	string RoomKey { get; }
	string DisplayedName { get; }
	bool IsReady { get; }

	void OnObjectMessage(BaseEvent evt);
	void OnConnectionLost(BaseEvent evt);
	void OnUserVariableUpdate(BaseEvent evt);
	void OnRoomVariableUpdate(BaseEvent evt);
	void OnUserEnterRoom(BaseEvent evt);
	void OnUserExitRoom(BaseEvent evt);
	void OnUserChat(BaseEvent evt);
	void SetPlayerLock(bool locked);
	void ForcePlayerUnlock();
}
