/*
 * Keeps the game core's room state and turns SmartFox room traffic into plain callbacks. A room
 * change saves the status and switches it to ChangingRooms. It registers one-shot listeners for
 * the join and error events, then sends a join or create request, and the listeners restore the
 * status and run the caller's action. Leaving sends one request per chosen room, then a coroutine
 * polls until those rooms are gone or five seconds pass. Room events go to whichever IRoom is
 * currently set, and a counter keeps nested room locks balanced. Debug requests use an extension
 * listener that removes itself on the first response carrying its command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Item;
using Map;
using QuestSystem;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Transition;
using UnityEngine;

// GameCore's room side: the current room object and the SmartFox room events it receives, room changes,
// user and room variables, chat, game mechanics and the debug requests.
public partial class GameCore
{
    /// <summary>
    /// Spawn point paired with DefaultRoom when GetDefaultExplorableRoomTransitionData builds the
    /// fallback transition.
    /// </summary>
    private const string DefaultSpawnPoint = "defaultSpawn";
    /// <summary>
    /// Seconds, on unscaled time, that WaitForRoomsLeftCoroutine waits before it gives up and calls
    /// onLeft anyway.
    /// </summary>
    private const float LeaveRoomTimeout = 5f;

    /// <summary>
    /// Unlocked mechanics; being a set, each mechanic logs and fires the unlock event at most once.
    /// </summary>
    private readonly HashSet<GameMechanic> mechanics = new HashSet<GameMechanic>();
    private readonly GameEvent<GameMechanic> mechanicUnlockedEvent = new GameEvent<GameMechanic>();
    /// <summary>
    /// LockRoom calls not yet matched by UnlockRoom; the "locked" user variable is sent only when
    /// the count goes from 0 to 1 and back to 0.
    /// </summary>
    private int roomLockCount;

    public IRoom CurrentRoomObject { get; private set; }

    public ISubscribableGameEvent<GameMechanic> MechanicUnlockedEvent { get { return mechanicUnlockedEvent; } }

    // The room the game starts in: the last room the quests remember, else the region's default.
    public string DefaultRoom
    {
        get
        {
            // lastRegion is tried first, then region; an unset or empty global falls through to
            // the next choice.
            string room = null;
            if (QuestManager.IsCreated)
            {
                room = QuestManager.Instance.GetGlobal("lastRegion");
                if (string.IsNullOrEmpty(room))
                {
                    room = QuestManager.Instance.GetGlobal("region");
                }
            }
            // Without a created QuestManager, room stays null and the region's default key is
            // returned.
            return string.IsNullOrEmpty(room) ? RegionController.DefaultRegionKey() : room;
        }
    }

    public bool IsInTutorialRoomMode
    {
        get
        {
            // True only when a main quest exists and its key contains "Tutorial"; the match is
            // case-sensitive.
            return QuestManager.IsCreated && QuestManager.Instance.HasMainQuest
                && QuestManager.Instance.MainQuest.QuestKey.Contains("Tutorial");
        }
    }

    #region Room object and events

    public void SetCurrentRoomObject(IRoom room)
    {
        CurrentRoomObject = room;
    }

    public void NullifyCurrentRoomObject()
    {
        CurrentRoomObject = null;
    }

    /// <summary>
    /// Forwards a call to the current room object; while none is set (after
    /// NullifyCurrentRoomObject and before the next SetCurrentRoomObject) the call is dropped.
    /// </summary>
    private void ToRoom(Action<IRoom> deliver)
    {
        if (CurrentRoomObject != null)
        {
            deliver(CurrentRoomObject);
        }
    }

    private void OnUserVariablesUpdate(BaseEvent evt)
    {
        var user = (User)evt.Params["user"];
        var changedVars = (ArrayList)evt.Params["changedVars"];
        // Only the local user's own changes touch the avatar config and fire
        // OnLocalUserVariableUpdate; the room object still gets every user's update below.
        if (user != null && LocalUser != null && user.Name == LocalUser.Name)
        {
            // The avatar is reparsed only once items are ready, and only when the string differs
            // from the current config's ToString, so an unchanged avatar is not rebuilt.
            if (changedVars.Contains("avatar") && ItemManager.Instance.IsReady)
            {
                string avatar = user.GetVariable("avatar").GetStringValue();
                if (PlayerAvatarConfig == null || PlayerAvatarConfig.ToString() != avatar)
                {
                    PlayerAvatarConfig = AvatarConfig.ParseConfig(avatar);
                }
            }
            if (OnLocalUserVariableUpdate != null)
            {
                OnLocalUserVariableUpdate(user, changedVars);
            }
        }
        ToRoom(r => r.OnUserVariableUpdate(evt));
    }

    // Holds the local player still while a transition or a panel needs it, and tells the others through the "locked" variable.
    public void LockRoom()
    {
        roomLockCount++;
        // The player lock is re-applied on the room at every call, while the network variable goes
        // out just for the first lock.
        ToRoom(r => r.SetPlayerLock(true));
        if (roomLockCount == 1 && LocalUser != null)
        {
            SendUserVariableUpdate("locked", true, VariableType.BOOL);
        }
    }

    public void UnlockRoom()
    {
        // With no lock held the call does nothing, so an extra UnlockRoom cannot push the count
        // below zero or resend the variable.
        if (roomLockCount == 0)
        {
            return;
        }
        roomLockCount--;
        ToRoom(r => r.SetPlayerLock(false));
        // For example, two LockRoom calls and one UnlockRoom leave the count at 1, so others still
        // see the player locked until the second unlock.
        if (roomLockCount == 0 && LocalUser != null)
        {
            SendUserVariableUpdate("locked", false, VariableType.BOOL);
        }
    }

    #endregion

    #region Room changes

    public ExplorableRoomTransitionData GetExplorableRoomTransitionData(string roomKey, string spawnPointKey)
    {
        return new ExplorableRoomTransitionData(roomKey, spawnPointKey, false, false);
    }

    public ExplorableRoomTransitionData GetDefaultExplorableRoomTransitionData()
    {
        return GetExplorableRoomTransitionData(DefaultRoom, DefaultSpawnPoint);
    }

    public void BeginRoomTransition(TransitionRoomMode mode)
    {
        // StayInCurrentRoom does nothing. GoToReturnRoom uses the stored return data when there is
        // any and otherwise falls to the default room. GoToQuickstartRoom sets the quickstart flag
        // first. Any other mode also ends at the default room.
        switch (mode)
        {
            case TransitionRoomMode.StayInCurrentRoom:
                return;
            case TransitionRoomMode.GoToReturnRoom:
                if (TransitionManager.ExplorableReturnData != null)
                {
                    TransitionManager.GoToExplorableRoom(TransitionManager.ExplorableReturnData);
                    return;
                }
                break;
            case TransitionRoomMode.GoToQuickstartRoom:
                isQuickstarting = true;
                break;
        }
        TransitionManager.GoToExplorableRoom(GetDefaultExplorableRoomTransitionData());
    }

    // Joins the room without leaving the others (the caller leaves them once in); an instance room is created when missing.
    public void ChangeRoomRequest(string roomName, Action onSuccess, Action onFail, bool isInstance)
    {
        if (smartFox == null || LocalUser == null)
        {
            Debug.LogError("[GameCore] Can't change to room " + roomName + ", not logged in");
            Run(onFail);
            return;
        }
        // When the room is already joined, success runs with no request and no listener left
        // waiting for a join event.
        if (smartFox.JoinedRooms.Any(r => r.Name == roomName))
        {
            Run(onSuccess);
            return;
        }

        // The status before the change is restored on both success and failure, but only if
        // nothing else changed it in the meantime.
        GameStatus previous = Status;
        SetStatus(GameStatus.ChangingRooms);
        // The listeners are registered before the request is sent, so the reply cannot arrive
        // before anyone is listening for it.
        ListenForJoin(roomName, () =>
        {
            if (Status == GameStatus.ChangingRooms) SetStatus(previous);
            Run(onSuccess);
        }, () =>
        {
            if (Status == GameStatus.ChangingRooms) SetStatus(previous);
            Run(onFail);
        });

        // An instance room unknown to the client is created as a one-user game room; the true
        // argument asks SmartFox to join it on creation, so the ROOM_JOIN listener still fires.
        if (isInstance && smartFox.RoomManager.GetRoomByName(roomName) == null)
        {
            smartFox.Send(new CreateRoomRequest(new RoomSettings(roomName) { IsGame = true, MaxUsers = 1 }, true, null));
        }
        else
        {
            smartFox.Send(new JoinRoomRequest(roomName, null, -1));
        }
    }

    public void CreateRoomRequest(RoomSettings settings, Action onSuccess, Action onFail)
    {
        if (smartFox == null || LocalUser == null)
        {
            Run(onFail);
            return;
        }
        // Unlike ChangeRoomRequest, the status is not changed; success waits for the join of the
        // room named in settings.
        ListenForJoin(settings.Name, onSuccess, onFail);
        smartFox.Send(new CreateRoomRequest(settings, true, null));
    }

    public void LeaveRoomRequest(LeaveRoomMode mode, Action onLeft)
    {
        // The chosen rooms are kept so that the coroutine waits for exactly these to disappear
        // from JoinedRooms.
        var rooms = new List<Room>();
        if (smartFox != null)
        {
            Room last = smartFox.LastJoinedRoom;
            foreach (Room room in smartFox.JoinedRooms)
            {
                // Rooms are matched by Id. For example, with A and B joined and B entered last,
                // LeaveAllButLastEnteredRoom leaves only A.
                bool isLast = last != null && room.Id == last.Id;
                if (mode == LeaveRoomMode.LeaveAllRooms
                    || (mode == LeaveRoomMode.LeaveLastEnteredRoom && isLast)
                    || (mode == LeaveRoomMode.LeaveAllButLastEnteredRoom && !isLast))
                {
                    rooms.Add(room);
                }
            }
            foreach (Room room in rooms)
            {
                smartFox.Send(new Sfs2X.Requests.LeaveRoomRequest(room));
            }
        }
        // With no rooms chosen or no connection, the loop condition is false at once, so onLeft
        // runs inside StartCoroutine itself.
        StartCoroutine(WaitForRoomsLeftCoroutine(rooms, onLeft));
    }

    private IEnumerator WaitForRoomsLeftCoroutine(List<Room> rooms, Action onLeft)
    {
        // Unscaled time is used, so a paused or slowed timescale does not stretch the timeout.
        float started = Time.unscaledTime;
        // Polls once a frame until none of the rooms is still joined, the connection is gone, or
        // the timeout passes; onLeft runs in every case.
        while (smartFox != null && rooms.Any(r => smartFox.JoinedRooms.Any(j => j.Id == r.Id)))
        {
            if (Time.unscaledTime - started > LeaveRoomTimeout)
            {
                Debug.LogWarning("[GameCore] Timed out while leaving rooms");
                break;
            }
            yield return null;
        }
        Run(onLeft);
    }

    private void ListenForJoin(string roomName, Action onJoined, Action onError)
    {
        // Declared before assignment so that either handler can remove both through stopListening.
        EventListenerDelegate onJoin = null;
        EventListenerDelegate onFail = null;
        Action stopListening = () =>
        {
            smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN, onJoin);
            smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN_ERROR, onFail);
            // One failure handler serves both join and creation errors and is removed together
            // with the join handler.
            smartFox.RemoveEventListener(SFSEvent.ROOM_CREATION_ERROR, onFail);
        };
        onJoin = evt =>
        {
            // Joins of other rooms are ignored, and the listener stays registered for the right
            // one.
            if (((Room)evt.Params["room"]).Name != roomName)
            {
                return;
            }
            stopListening();
            Run(onJoined);
        };
        onFail = evt =>
        {
            stopListening();
            Debug.LogWarning("[GameCore] Could not join room " + roomName + ": " + evt.Params["errorMessage"]);
            Run(onError);
        };
        smartFox.AddEventListener(SFSEvent.ROOM_JOIN, onJoin);
        smartFox.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, onFail);
        smartFox.AddEventListener(SFSEvent.ROOM_CREATION_ERROR, onFail);
    }

    private static void Run(Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    #endregion

    #region Variables and chat

    /// <summary>
    /// Coerces value to the declared type first; for example, an int 1 sent as BOOL becomes true.
    /// Types not listed pass value through unchanged.
    /// </summary>
    public void SendUserVariableUpdate(string key, object value, VariableType type)
    {
        switch (type)
        {
            case VariableType.BOOL: value = Convert.ToBoolean(value); break;
            case VariableType.INT: value = Convert.ToInt32(value); break;
            case VariableType.DOUBLE: value = Convert.ToDouble(value); break;
            // A null string value stays null rather than becoming empty.
            case VariableType.STRING: value = value == null ? null : value.ToString(); break;
        }
        SendUserVariablesUpdate(new SetUserVariablesRequest(new List<UserVariable> { new SFSUserVariable(key, value) }));
    }

    public void SendUserVariablesUpdate(SetUserVariablesRequest request)
    {
        if (smartFox == null || LocalUser == null)
        {
            Debug.LogWarning("[GameCore] Not logged in, user variables not sent");
            return;
        }
        smartFox.Send(request);
    }

    public void SendRoomVariablesUpdate(SetRoomVariablesRequest request)
    {
        if (smartFox == null || LocalUser == null)
        {
            Debug.LogWarning("[GameCore] Not logged in, room variables not sent");
            return;
        }
        smartFox.Send(request);
    }

    public void SendIsBattling(bool isBattling)
    {
        SendUserVariableUpdate("battling", isBattling, VariableType.BOOL);
    }

    public void SendIsSpawnPointSet(bool isSet)
    {
        SendUserVariableUpdate("spawnPointSet", isSet, VariableType.BOOL);
    }

    public void SaveAvatar()
    {
        if (PlayerAvatarConfig != null)
        {
            SendUserVariableUpdate("avatar", PlayerAvatarConfig.ToString(), VariableType.STRING);
        }
    }

    public void SendChat(string message)
    {
        if (smartFox != null && LocalUser != null && !string.IsNullOrEmpty(message))
        {
            // Empty messages, and sends while logged out, are dropped without a log.
            smartFox.Send(new PublicMessageRequest(message));
        }
    }

    public bool IsMuted()
    {
        return LocalUserFlag("muted");
    }

    public bool IsVerified()
    {
        return LocalUserFlag("verified");
    }

    private bool LocalUserFlag(string name)
    {
        // A missing user or missing variable reads as false.
        return LocalUser != null && LocalUser.ContainsVariable(name) && LocalUser.GetVariable(name).GetBoolValue();
    }

    #endregion

    #region Mechanics

    public bool IsMechanicEnabled(GameMechanic mechanic)
    {
        // None counts as always enabled, so content that needs no mechanic is never blocked.
        return mechanic == GameMechanic.None || mechanics.Contains(mechanic);
    }

    public void AddMechanic(GameMechanic mechanic)
    {
        // HashSet.Add returns false for a mechanic already held, so a duplicate neither logs nor
        // fires the event.
        if (mechanic != GameMechanic.None && mechanics.Add(mechanic))
        {
            Log.TrackInfo("GameCore", "Mechanic unlocked: " + mechanic);
            mechanicUnlockedEvent.Fire(mechanic);
        }
    }

    public TransactionElement CreateMembershipNeededTransactionElement()
    {
        // The callback returns false when there is no panel manager and true once the membership
        // panel is shown; a non-empty message replaces the panel's description text.
        return new MembershipNeededPromptElement(message =>
        {
            if (!UIGamePanelManager.Instance)
            {
                return false;
            }
            var panel = UIGamePanelManager.Instance.Show<GetMembershipPanel>(true);
            if (panel != null && panel.description != null && !string.IsNullOrEmpty(message))
            {
                panel.description.text = message;
            }
            return true;
        });
    }

    #endregion

    #region Debug requests

    public void DebugGetRoomList()
    {
        SendRequest("DEBUG_GET_ROOM_LIST", new SFSObject(), response =>
        {
            // Only an OK result with a developer console present updates its room dictionary; any
            // other result is ignored.
            if (response.GetUtfString("RESULT_CODE") == "OK" && DevelopersConsole.Instance)
            {
                DevelopersConsole.Instance.SetRoomDictionary(ParseDebugRoomList((SFSObject)response));
            }
        });
    }

    // ROOMS: the room keys; NAMES (optional, same order): their display names.
    public static Dictionary<string, string> ParseDebugRoomList(SFSObject obj)
    {
        // A key gets its name when NAMES has one at the same index, otherwise itself; ROOMS [a, b]
        // with NAMES [A] gives a to A and b to b. A repeated key keeps its last name.
        var rooms = new Dictionary<string, string>();
        string[] keys = obj.GetUtfStringArray("ROOMS");
        string[] names = obj.GetUtfStringArray("NAMES");
        if (keys != null)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                rooms[keys[i]] = names != null && i < names.Length ? names[i] : keys[i];
            }
        }
        return rooms;
    }

    public void DEBUG_ResetUser(EpisodeCode episode, Action<bool> onComplete)
    {
        var parameters = new SFSObject();
        // The episode goes to the server as its enum member name.
        parameters.PutUtfString("EPISODE_CODE", episode.ToString());
        SendRequest("DEBUG_RESET_USER", parameters, response =>
        {
            if (onComplete != null)
            {
                onComplete(response.GetUtfString("RESULT_CODE") == "OK");
            }
        });
    }

    private void SendRequest(string command, ISFSObject parameters, Action<ISFSObject> onResponse)
    {
        // Without a connection the request is dropped and onResponse never runs.
        if (smartFox == null || LocalUser == null)
        {
            return;
        }
        EventListenerDelegate listener = null;
        listener = evt =>
        {
            // Responses to other commands are skipped; the listener removes itself on the first
            // matching one and then passes its params on.
            if ((string)evt.Params["cmd"] != command)
            {
                return;
            }
            smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, listener);
            onResponse((ISFSObject)evt.Params["params"]);
        };
        smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, listener);
        smartFox.Send(new ExtensionRequest(command, parameters));
    }

    #endregion
}
