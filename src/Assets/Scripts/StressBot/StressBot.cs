/*
 * Drives one simulated player against a SmartFox server to generate load. Initialize starts a
 * chain of callbacks: connect, log into the game zone, fetch item definitions, then fetch and
 * filter rooms. After that it joins a random room, loads its layout and loops through moves, chat
 * and emotes before hopping rooms. An unrecognised account detours through the Login zone to
 * register. Each step is reported by name through SendMessageUpwards("actionCount", ...), and a
 * lost connection destroys the bot.
 */
using Item;
using SimpleJSON;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StressBot : MonoBehaviour
{
    /// <summary>
    /// Settings from Initialize: servers, game version, room prefix, and the leave and chat
    /// probabilities read by RunCoroutine.
    /// </summary>
    private StressBotData data;

    private SmartFox smartFox;
    private string username;
    private string password;

    private GameServer currentServer;
    private Room currentRoom;

    /// <summary>
    /// Prop nodes of the loaded room layout; RunCoroutine moves the bot to their positions.
    /// </summary>
    private List<XMLNode> props;
    /// <summary>
    /// Room keys from the server after IsRoomKeyValid filtering; only the keys are used.
    /// </summary>
    private Dictionary<string, string> roomList;
    private Dictionary<string, Item.ItemDefn> itemList;

    /// <summary>
    /// SmartFox listeners only run when ProcessEvents is called, so every callback in this class
    /// runs here on the main thread at the fixed timestep.
    /// </summary>
    void FixedUpdate()
    {
        if (smartFox != null)
        {
            smartFox.ProcessEvents();
        }
    }

    void OnDestroy()
    {
        Cleanup();
    }

    void OnApplicationQuit()
    {
        Cleanup();
    }

    #region Initialization
    /// <summary>
    /// Stores credentials and settings, then connects to the first configured server, so
    /// data.servers needs at least one entry.
    /// </summary>
    public void Initialize(string username, string password, StressBotData data)
    {
        this.username = username;
        this.password = password;
        this.data = data;

        //Connect to the first server
        currentServer = data.servers[0];
        Connect(currentServer);
    }

    /// <summary>
    /// Shared by OnDestroy and OnApplicationQuit. Listeners are removed before disconnecting so no
    /// handler of this bot runs during teardown. The quit request is only made when a client was
    /// still held.
    /// </summary>
    void Cleanup()
    {
        if (smartFox != null)
        {
            smartFox.RemoveAllEventListeners();

            if (smartFox.IsConnected)
            {
                smartFox.Disconnect();
            }

            smartFox = null;

            Application.Quit();
        }
    }
    #endregion

    #region UniversalScripts
    /// <summary>
    /// Returns at once while a connection is open or opening. Otherwise it builds a fresh client
    /// and adds a one-shot CONNECTION listener. On success that listener records the server and
    /// logs into the game zone; on failure it only logs.
    /// </summary>
    void Connect(GameServer server)
    {
        if (smartFox != null)
        {
            if (smartFox.IsConnected || smartFox.IsConnecting)
            {
                return;
            }
        }

        InitializeSmartFox();

        // SendMessageUpwards calls an actionCount method on this object and its parents, which is
        // how every step is counted.
        SendMessageUpwards("actionCount", "initialiseSmartFox");

        // Declared before assignment so the lambda can refer to itself and unregister after the
        // first CONNECTION event.
        EventListenerDelegate onConnection = null;
        onConnection = (evt =>
        {
            smartFox.RemoveEventListener(SFSEvent.CONNECTION, onConnection);

            bool success = (bool)evt.Params["success"];
            if (success)
            {
                SendMessageUpwards("actionCount", "connect");
                currentServer = server;
                Debug.Log("[" + this.GetType().Name + "] " + username + " successfully connected to " + server.name);
                Login("Aetherlight");
            }
            else
            {
                Debug.LogError("[" + this.GetType().Name + "] " + username + " failed to connect to " + server.name);
            }
        });
        smartFox.AddEventListener(SFSEvent.CONNECTION, onConnection);

        SendMessageUpwards("actionCount", "connect_attempt");

        smartFox.Connect(server.ip, server.port);
    }

    /// <summary>
    /// Disconnects any previous client, then creates one with error-only logging and the persistent
    /// handlers for lost connection, login and room join results.
    /// </summary>
    void InitializeSmartFox()
    {
        UninitializeSmartFox();

        smartFox = new SmartFox(true);

        smartFox.Log.LoggingLevel = LogLevel.ERROR;

        smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);

        smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
        smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);

        smartFox.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
        smartFox.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
    }

    void UninitializeSmartFox()
    {
        if (smartFox == null)
        {
            return;
        }

        smartFox.Disconnect();
        smartFox = null;
    }

    /// <summary>
    /// The MD5-hashed password goes into the LoginRequest and the PASSWORD field, next to the
    /// platform and the versions from data.gameVersion.
    /// </summary>
    void Login(string zone)
    {
        string psw = PasswordUtil.MD5Password(password);

        SFSObject sfsObject = new SFSObject();
        sfsObject.PutUtfString("PASSWORD", psw);
        sfsObject.PutUtfString("PLATFORM", "osx");
        sfsObject.PutUtfString("SERVER_VERSION", data.gameVersion.ServerVersion);
        sfsObject.PutUtfString("APP_VERSION", data.gameVersion.ApplicationVersion);

        Debug.Log("[" + this.GetType().Name + "] " + username + " is sending request to login to " + zone + " zone");
        smartFox.Send(new LoginRequest(username, psw, zone, sfsObject));

        SendMessageUpwards("actionCount", "login_attempt");
    }

    /// <summary>
    /// Runs onLogout at once when no zone is joined. Otherwise it runs it from a one-shot LOGOUT
    /// listener, so a follow-up login starts only after the logout event.
    /// </summary>
    void Logout(Action onLogout)
    {
        if (smartFox.CurrentZone == null)
        {
            if (onLogout != null)
            {
                onLogout();
            }
            return;
        }

        EventListenerDelegate onLogoutEvent = null;
        onLogoutEvent = (evt =>
        {
            smartFox.RemoveEventListener(SFSEvent.LOGOUT, onLogoutEvent);

            Debug.Log("[" + this.GetType().Name + "] " + username + " successfully logged out");
            if (onLogout != null)
            {
                onLogout();
            }
        });
        smartFox.AddEventListener(SFSEvent.LOGOUT, onLogoutEvent);

        Debug.Log("[" + this.GetType().Name + "] " + username + " is sending request to logout");
        smartFox.Send(new LogoutRequest());
    }

    /// <summary>
    /// Runs in the Login zone. Registers with a random gender; on an OK response it logs out and
    /// back into the game zone, which leads to InitialiseGame.
    /// </summary>
    void Register()
    {
        // Integer Random.Range excludes the maximum, so this yields 0 or 1, an even split.
        Gender gender = (UnityEngine.Random.Range(0, 2) == 0) ? Gender.MALE : Gender.FEMALE;
        SFSObject _userInfo = MainMenu.CreateSignupVars(username, username, password, password, "stressbot@mailinator.com",
                                gender.name, null, 0, 0, 0, 0);

        ExtensionRequest request = new ExtensionRequest("USER_REGISTRATION", _userInfo);
        SendExtensionRequest("USER_REGISTRATION", request, (SFSObject obj) =>
        {
            if (obj == null)
            {
                Debug.LogError("[" + this.GetType().Name + "] " + username + " failed to register");
                return;
            }

            SendMessageUpwards("actionCount", "register");
            Logout(() => Login("Aetherlight"));
        });
    }

    void InitialiseGame()
    {
        SendUserVariablesRequest(new SFSUserVariable("battling", false));

        InitialiseItemList();
    }

    /// <summary>
    /// Items load before rooms because entering a room ends in RandomizeAvatar, which reads
    /// itemList.
    /// </summary>
    void InitialiseItemList()
    {
        Debug.Log("[" + this.GetType().Name + "] " + username + " is initialising item list");

        var userVariables = new SFSObject();
        var request = new ExtensionRequest("GET_ITEM_DEFINITIONS", userVariables);

        SendExtensionRequest("GET_ITEM_DEFINITIONS", request, (SFSObject obj) =>
        {
            itemList = ItemManager.ParseItemDefinitions(obj);

            InitialiseRoomList();
        });
    }
#endregion

    #region RoomScripts
    void InitialiseRoomList()
    {
        Debug.Log("[" + this.GetType().Name + "] " + username + " is initialising room list");

        var userVariables = new SFSObject();
        var request = new ExtensionRequest("DEBUG_GET_ROOM_LIST", userVariables);

        SendExtensionRequest("DEBUG_GET_ROOM_LIST", request, (SFSObject obj) =>
        {
            roomList = GameCore.ParseDebugRoomList(obj);

            //Removing invalid rooms
            Predicate<string> invalidStart = (IsRoomKeyValid);
            // A copy of the keys is needed because roomList cannot be changed while its own keys
            // are enumerated.
            List<string> keyList = roomList.Keys.ToList<string>();
            // RemoveAll strips the valid keys, leaving the invalid ones to delete from roomList;
            // with prefix "A_", keys A_Hall, A_Tutorial and B_Hall leave only A_Hall.
            keyList.RemoveAll(invalidStart);

            foreach (string key in keyList)
            {
                roomList.Remove(key);
            }

            EnterRandomRoom();
        });
    }

    /// <summary>
    /// Picks a uniformly random key. A different room is joined through ChangeRoom, whose ROOM_JOIN
    /// event restarts the cycle. If the pick is the current room, the wander loop restarts without
    /// rejoining. With no rooms it only logs and the bot stays idle.
    /// </summary>
    void EnterRandomRoom()
    {
        if (roomList == null || roomList.Count < 1)
        {
            Debug.LogError("[" + this.GetType().Name + "] " + username + " couldn't find any valid rooms.");
            return;
        }

        //Pick a random room
        int roomIndex = UnityEngine.Random.Range(0, roomList.Count);
        string roomKey = roomList.Keys.ToList<string>()[roomIndex];

        if (currentRoom == null || currentRoom.Name != roomKey)
        {
            ChangeRoom(roomKey);
        }
        else
        {
            if (currentRoom != null)
            {
                StartCoroutine(RunCoroutine());
            }
        }
    }

    /// <summary>
    /// Rejects null keys and tutorial rooms. When data.roomPrefix has more than one character, a
    /// key must start with it; a one-character or null prefix imposes nothing.
    /// </summary>
    bool IsRoomKeyValid(string roomKey)
    {
        if (roomKey == null)
        {
            return false;
        }

        if (roomKey.EndsWith("Tutorial"))
        {
            return false;
        }

        if (data.roomPrefix != null && data.roomPrefix.Length > 1)
        {
            if (roomKey.StartsWith(data.roomPrefix))
            {
                return true;
            }
            return false;
        }

        return true;
    }

    /// <summary>
    /// The id of the last joined room is passed as the room to leave, or -1 when none has been
    /// joined.
    /// </summary>
    void ChangeRoom(String roomKey)
    {
        if (!smartFox.RoomManager.ContainsRoom(roomKey))
        {
            Debug.LogError("[" + this.GetType().Name + "] " + username + " tried to enter invalid room: " + roomKey);
        }

        SendMessageUpwards("actionCount", "room_attempt");

        Room lastRoom = smartFox.LastJoinedRoom;
        var roomId = lastRoom == null ? -1 : lastRoom.Id;

        smartFox.Send(new JoinRoomRequest(roomKey, null, roomId));
    }

    /// <summary>
    /// Moves this object and publishes the coordinates as x, y and z user variables cast to double.
    /// </summary>
    void ChangePosition(Vector3 pos)
    {
        transform.position = pos;

        List<UserVariable> userVariables = new List<UserVariable>();
        userVariables.Add(new SFSUserVariable("x", (double)pos.x));
        userVariables.Add(new SFSUserVariable("y", (double)pos.y));
        userVariables.Add(new SFSUserVariable("z", (double)pos.z));

        SendUserVariablesRequest(userVariables);
    }

    /// <summary>
    /// Starts from a default config with a random gender and fills five slots with random items. It
    /// then randomises seven colour entries and publishes the config string as the avatar variable.
    /// </summary>
    void RandomizeAvatar()
    {
        AvatarConfig config = AvatarConfig.CreateDefault(true);
        config.gender = (UnityEngine.Random.Range(0, 2) == 0) ? Gender.MALE : Gender.FEMALE;

        config.EquipItem(AvatarConfig.EquipableSlots.Hair, GetRandomItem("HAIR_", config.gender).key);
        config.EquipItem(AvatarConfig.EquipableSlots.Head, GetRandomItem("HEAD_", config.gender).key);
        config.EquipItem(AvatarConfig.EquipableSlots.Hat, GetRandomItem("HAT_", config.gender).key);
        config.EquipItem(AvatarConfig.EquipableSlots.Mask, GetRandomItem("MASK_", config.gender).key);
        config.EquipItem(AvatarConfig.EquipableSlots.Body, GetRandomItem("BODY_", config.gender).key);

        config.characterColors.colors["sb"] = GetRandomColor();
        config.characterColors.colors["sh"] = GetRandomColor();
        config.characterColors.colors["hb"] = GetRandomColor();
        config.characterColors.colors["hh"] = GetRandomColor();
        config.characterColors.colors["ha"] = GetRandomColor();
        config.characterColors.colors["lb"] = GetRandomColor();
        config.characterColors.colors["eye"] = GetRandomColor();

        Debug.Log("[" + this.GetType().Name + "] " + username + " changed avatar config: " + config.ToString());

        SendUserVariablesRequest(new SFSUserVariable("avatar", config.ToString()));
    }

    /// <summary>
    /// Returns a random definition whose key starts with prefix, does not end in Recipe and has
    /// positive maxAmount; needs itemList loaded and at least one match.
    /// </summary>
    ItemDefn GetRandomItem(string prefix, Gender gender)
    {
        List<KeyValuePair<string, ItemDefn>> pairList = itemList.Where(kv =>
        {
            if (!kv.Key.StartsWith(prefix) || kv.Key.EndsWith("Recipe") || kv.Value.maxAmount <= 0)
            {
                return false;
            }
            return true;
        }).ToList();

        return pairList[UnityEngine.Random.Range(0, pairList.Count)].Value;
    }

    private static Color GetRandomColor()
    {
        // Each channel is uniform in 0 to 1; alpha keeps the Color default of 1.
        return new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
    }

    /// <summary>
    /// Started from OnRoomJoin. Waits a frame at a time until the layout has loaded, then sets
    /// name, spawn flag and a level from 0 to 9. It keeps the prop nodes, randomises the avatar and
    /// starts the wander loop.
    /// </summary>
    IEnumerator LoadRoomCoroutine(string roomKey)
    {
        ExplorableRoomLoader configLoader = new ExplorableRoomLoader(() => smartFox);
        configLoader.LoadRoom(roomKey, roomKey, null);
        while (!configLoader.IsLoaded)
        {
            yield return null;
        }

        List<UserVariable> userVariables = new List<UserVariable>();
        userVariables.Add(new SFSUserVariable("charName", username + " ."));
        userVariables.Add(new SFSUserVariable("spawnPointSet", true));
        userVariables.Add(new SFSUserVariable("level", UnityEngine.Random.Range(0, 10)));

        SendUserVariablesRequest(userVariables);
        
        props = configLoader.config.GetNodesOfType("prop");

        Debug.Log("[" + this.GetType().Name + "] " + username + " successfully loaded room: " + roomKey);

        RandomizeAvatar();

        StartCoroutine(RunCoroutine());
    }

    /// <summary>
    /// Each pass leaves with probability data.roomPercent, waiting 2 to 5 seconds and then calling
    /// EnterRandomRoom. Otherwise it moves to a random prop, waits 1 to 3 seconds, maybe chats with
    /// probability data.chatPercent, shrugs and waits 2.5 seconds. With roomPercent 0.2, about one
    /// pass in five ends the loop.
    /// </summary>
    IEnumerator RunCoroutine()
    {
        while (true)
        {
            if (data.roomPercent > UnityEngine.Random.Range(0f, 1f))
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
                break;
            }

            int propId = UnityEngine.Random.Range(0, props.Count);
            // Uses the p child of the prop's trans node as the position; props must not be empty.
            Vector3 position = props[propId].GetFirstNodeOfType("trans").GetFirstNodeOfType("p").GetVector3();

            ChangePosition(position);

            SendMessageUpwards("actionCount", "move");

            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));

            if (data.chatPercent >= UnityEngine.Random.Range(0f, 1f))
            {
                // Sent when the web request below returns an error.
                string jokeMessage = "Chuck Norris Rocks!";

                WWW itemsData = new WWW("http://api.icndb.com/jokes/random?exclude=[explicit]");
                yield return itemsData;

                if (String.IsNullOrEmpty(itemsData.error))
                {
                    JSONNode joke = JSON.Parse(itemsData.text);

                    jokeMessage = joke["value"]["joke"].Value;
                }   

                var userVariables = new SFSObject();
                userVariables.PutUtfString("MESSAGE", jokeMessage);

                var request = new ExtensionRequest("CHAT_MESSAGE", userVariables);
                SendExtensionRequest("CHAT_MESSAGE", request, null);

                SendMessageUpwards("actionCount", "chat");
            }

            smartFox.Send(new PublicMessageRequest("EMO:SHRUG"));

            SendMessageUpwards("actionCount", "shrug");

            yield return new WaitForSeconds(2.5f);
        }

        EnterRandomRoom();
    }
    #endregion

    #region NetworkScripts
    void SendUserVariablesRequest(UserVariable userVar)
    {
        SendUserVariablesRequest(new UserVariable[] { userVar });
    }

    void SendUserVariablesRequest(ICollection<UserVariable> vars)
    {
        SetUserVariablesRequest setUserVariablesRequest = new SetUserVariablesRequest(vars);
        smartFox.Send(setUserVariablesRequest);
    }

    /// <summary>
    /// Sends request and listens for EXTENSION_RESPONSE, ignoring other command names. The first
    /// response whose cmd equals type unregisters the listener and gives onResponse the params when
    /// RESULT_CODE is OK, or null otherwise. Responses are matched by command name alone.
    /// </summary>
    void SendExtensionRequest(string type, IRequest request, Action<SFSObject> onResponse)
    {
        EventListenerDelegate listener = null;
        listener = ((evt) =>
        {
            string cmd = (string)evt.Params["cmd"];

            if (type != cmd)
            {
                return;
            }

            smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, listener);

            if (onResponse != null)
            {
                SFSObject response = (SFSObject)evt.Params["params"];

                var result = response.GetUtfString("RESULT_CODE");
                onResponse(result == "OK" ? response : null);
            }
        });
        smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, listener);

        smartFox.Send(request);
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Destroying the GameObject runs OnDestroy, which calls Cleanup and asks the application to
    /// quit.
    /// </summary>
    void OnConnectionLost(BaseEvent evt)
    {
        Debug.LogWarning("[" + this.GetType().Name + "] " + username + " lost connection, self-destructing");

        Destroy(gameObject);
    }

    /// <summary>
    /// Login zone leads to Register, the game zone to InitialiseGame; any other zone is ignored.
    /// </summary>
    void OnLogin(BaseEvent evt)
    {
        Debug.Log("[" + this.GetType().Name + "] " + username + " successfully logged into " + smartFox.CurrentZone + " zone");
        switch (smartFox.CurrentZone)
        {
            case "Login":
                SendMessageUpwards("actionCount", "register_attempt");

                Register();
                break;
            case "Aetherlight":
                SendMessageUpwards("actionCount", "login");

                InitialiseGame();
                break;
        }
    }

    /// <summary>
    /// Only ERROR_NOT_RECOGNISED is handled, by logging out and into the Login zone, where OnLogin
    /// registers the bot; other errors leave it idle.
    /// </summary>
    void OnLoginError(BaseEvent evt)
    {
        string errorMessage = (string)evt.Params["errorMessage"];

        Debug.LogError("[" + this.GetType().Name + "] " + username + " failed to login: " + errorMessage);

        if (errorMessage == "ERROR_NOT_RECOGNISED")
        {
            Logout(() => Login("Login"));
        }
    }

    /// <summary>
    /// LoadRoomCoroutine loads this room's layout and then starts the wander loop.
    /// </summary>
    void OnRoomJoin(BaseEvent evt)
    {
        currentRoom = (Sfs2X.Entities.SFSRoom)evt.Params["room"];

        Debug.Log("[" + this.GetType().Name + "] " + username + " successfully entered room: " + currentRoom.Name);

        StartCoroutine(LoadRoomCoroutine(currentRoom.Name));

        SendMessageUpwards("actionCount", "room");
    }

    /// <summary>
    /// Retries with another random pick, which may be the same room.
    /// </summary>
    void OnRoomJoinError(BaseEvent evt)
    {
        var room = (SFSRoom)evt.Params["room"];
        if (room != null)
        {
            Debug.LogError("[" + this.GetType().Name + "] " + username + " failed to enter room: " + room.Name);
        } 
        else 
        {
            Debug.LogError("[" + this.GetType().Name + "] " + username + " failed to enter room: null");
        }

        EnterRandomRoom();
    }
    #endregion
}
