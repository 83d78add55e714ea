/*
 * Connects to a SmartFox game server, logs in, tracks the game status and then loads the player's
 * state through the managers before starting the game. InitialiseAndConnect gets a server list,
 * picks a server and connects. OnConnection then sends the queued pendingLogin, and when the
 * logout that Login sends completes, OnLogout sends it instead. A login-zone answer only sets
 * LoggedIn. A game-zone answer stores server time, episodes, avatar and characters, runs
 * InitialiseManagers, and WaitForManagersCoroutine turns LoggedIn into Ready, which
 * StartGameCoroutine waits for. SmartFox handlers run from Update's ProcessEvents call, and
 * pendingLogin, loginCallback and startMode carry a login from the call that asks for it to the
 * handler that answers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bundles;
using Item;
using Map;
using QuestSystem;
using Requests;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using SimpleJSON;
using Tracking;
using UnityEngine;

// The game's core: owns the SmartFox connection, logs in, tracks the game status, initialises the
// managers and starts the game in the default room. Rooms, variables and chat are in GameCore.Rooms.cs.
public partial class GameCore : Singleton<GameCore>
{
    /// <summary>
    /// Login treats any zone name other than LoginZone as a game login and always queues it under
    /// GameZone.
    /// </summary>
    public const string LoginZone = "Login";
    public const string GameZone = "Aetherlight";

    /// <summary>
    /// The fallback list when the API returns no servers; LoadServerList reads it without needing
    /// an instance.
    /// </summary>
    private const string ServerListResource = "Data/GameServers";
    /// <summary>
    /// Read in ConnectCoroutine; when no server's name equals the saved value, the first server in
    /// the list is used.
    /// </summary>
    private const string SelectedServerPrefKey = "GameCore.SelectedServer";
    private const string SavedUsernamePrefKey = "GameCore.SavedUsername";
    private const string SavedPasswordPrefKey = "GameCore.SavedPassword";
    /// <summary>
    /// Only the key's presence matters: IsFirstTimeOnDevice tests HasKey, and OnLogin writes 1 on
    /// every game-zone login.
    /// </summary>
    private const string HasLoggedInPrefKey = "GameCore.HasLoggedIn";
    /// <summary>
    /// Compared with the USER_STATUS that OnLogin receives; when they match, neither the intro
    /// event nor StartGame runs.
    /// </summary>
    private const string TrialEndedStatus = "TRIAL_ENDED";

    public GameVersion gameVersion;

    public delegate void UserVariableUpdateHandler(User user, ArrayList changedVars);

    public event Action<GameStatus> OnGameStatusUpdate;
    public event Action<string, bool> OnMessageUpdate;
    public event UserVariableUpdateHandler OnLocalUserVariableUpdate;
    public event Action<List<EpisodeCode>> OnGlobalEpisodeDataUpdate;

    /// <summary>
    /// Fired for every login answer, success or refusal, to all subscribers, while loginCallback
    /// reaches only the caller of that one login.
    /// </summary>
    private readonly GameEvent<LoginResult> loginResponseEvent = new GameEvent<LoginResult>();
    private readonly GameEvent<UnityEngine.Object> firstLoginResponseEvent = new GameEvent<UnityEngine.Object>();
    private readonly GameEvent<string> adminMessageEvent = new GameEvent<string>();

    private SmartFox smartFox;
    /// <summary>
    /// The login to send once the connection or a logout allows it; SendPendingLogin takes it and
    /// sets this to null, and AutoLogin reads Connected with no pending login as a finished,
    /// refused attempt.
    /// </summary>
    private PendingLogin pendingLogin;
    /// <summary>
    /// The onResponse of the login in flight, set by SendPendingLogin or RefuseLogin and cleared by
    /// FireLoginResponse before it is called.
    /// </summary>
    private Action<LoginResult> loginCallback;
    /// <summary>
    /// Set by Reconnect only after Login has cleared it, and read and cleared by OnLogin; login
    /// errors and ReconnectFromLoginScene also clear it.
    /// </summary>
    private TransitionRoomMode? startMode;
    /// <summary>
    /// Kept so StartGame can stop a previous start that is still waiting for Ready.
    /// </summary>
    private Coroutine startGameCoroutine;
    private Coroutine managersCoroutine;
    /// <summary>
    /// Server clock minus local clock, worked out in OnLogin; if the server says 10:00:03 while the
    /// device says 10:00:00, this is +3 s and CurrentTime runs 3 s ahead.
    /// </summary>
    private TimeSpan serverTimeOffset = TimeSpan.Zero;
    /// <summary>
    /// Replaced on each game-zone login, and listeners get a copy in InitialiseManagers.
    /// </summary>
    private List<EpisodeCode> inactiveEpisodes = new List<EpisodeCode>();
    private bool chatEnabled;
    private bool soundEnabled;

    private class PendingLogin
    {
        public string zone;
        public string username;
        public string password;
        public Action<LoginResult> onResponse;
    }

    public SmartFox SmartFox { get { return smartFox; } }
    public GameStatus Status { get; private set; }
    public string LastMessage { get; private set; }
    public User LocalUser { get { return smartFox != null ? smartFox.MySelf : null; } }
    public string Username { get; private set; }
    public string Password { get; private set; }
    public DateTime CurrentTime { get { return DateTime.UtcNow + serverTimeOffset; } }
    public bool LastLostConnectionByKick { get; private set; }
    public MapController MapController { get; private set; }
    public AvatarConfig PlayerAvatarConfig { get; set; }
    public bool isQuickstarting;
    public bool requiresAetherSpawn;

    public ISubscribableGameEvent<LoginResult> OnLoginResponseEvent { get { return loginResponseEvent; } }
    public ISubscribableGameEvent<UnityEngine.Object> OnFirstLoginResponseEvent { get { return firstLoginResponseEvent; } }
    public ISubscribableGameEvent<string> AdminMessageEvent { get { return adminMessageEvent; } }

    /// <summary>
    /// Both saved credentials read as "" when never saved, and storing null writes "".
    /// </summary>
    public static string SavedUsername
    {
        get { return PlayerPrefs.GetString(SavedUsernamePrefKey, ""); }
        set { PlayerPrefs.SetString(SavedUsernamePrefKey, value ?? ""); }
    }

    public static string SavedPassword
    {
        get { return PlayerPrefs.GetString(SavedPasswordPrefKey, ""); }
        set { PlayerPrefs.SetString(SavedPasswordPrefKey, value ?? ""); }
    }

    /// <summary>
    /// True until the first game-zone login writes HasLoggedInPrefKey.
    /// </summary>
    public bool IsFirstTimeOnDevice { get { return !PlayerPrefs.HasKey(HasLoggedInPrefKey); } }
    public bool InTestEnvironment { get { return Utils.IsEditor; } }
    public bool InContentPreloadEnvironment { get { return Utils.IsMobile; } }

    /// <summary>
    /// Awake loads the field directly, defaulting to on; only this setter writes the preference.
    /// </summary>
    public bool ChatEnabled
    {
        get { return chatEnabled; }
        set
        {
            chatEnabled = value;
            PlayerPrefs.SetInt("GameCore.ChatEnabled", value ? 1 : 0);
        }
    }

    /// <summary>
    /// The setter also sets AudioListener.volume to 1 or 0, so Awake goes through it to bring the
    /// volume in line with the saved preference.
    /// </summary>
    public bool SoundEnabled
    {
        get { return soundEnabled; }
        set
        {
            soundEnabled = value;
            PlayerPrefs.SetInt("GameCore.SoundEnabled", value ? 1 : 0);
            AudioListener.volume = value ? 1f : 0f;
        }
    }

    // All the managers the game needs before a room can load.
    public bool IsReadyToTransition
    {
        get
        {
            // Needs Ready plus five managers; QuestManager.ReadyForRoomLoad is checked only in
            // WaitForManagersCoroutine, which is what sets Ready.
            return Status == GameStatus.Ready && ItemManager.Instance.IsReady && StatsManager.Instance.IsInitialized
                && BundleManager.Instance.IsInitialized && PermissionManager.Instance.Ready && EpisodeManager.Instance.Ready;
        }
    }

    /// <summary>
    /// Keeps a single instance that survives scene loads by destroying any later copy. A
    /// gameVersion assigned on the object is kept, otherwise it is loaded from resources. Status is
    /// assigned directly, so no OnGameStatusUpdate fires for StartingUp.
    /// </summary>
    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        if (gameVersion == null)
        {
            gameVersion = GameVersion.LoadFromResources();
        }
        chatEnabled = PlayerPrefs.GetInt("GameCore.ChatEnabled", 1) == 1;
        SoundEnabled = PlayerPrefs.GetInt("GameCore.SoundEnabled", 1) == 1;
        MapController = gameObject.AddComponent<MapController>();
        Status = GameStatus.StartingUp;
        Debug.Log("[GameCore] Starting up, version " + gameVersion.ApplicationVersion);
    }

    private void Update()
    {
        // The connection exists only after CreateSmartFox, and before that there are no events to
        // process.
        if (smartFox != null)
        {
            smartFox.ProcessEvents();
        }
    }

    /// <summary>
    /// A copy destroyed in Awake returns here early, so it cannot disconnect the live instance's
    /// connection.
    /// </summary>
    private void OnDestroy()
    {
        if (instance != this)
        {
            return;
        }
        if (smartFox != null)
        {
            smartFox.RemoveAllEventListeners();
            smartFox.Disconnect();
        }
        instance = null;
    }

    /// <summary>
    /// Repeating the current status does nothing, so each listener hears each change once and no
    /// Debug.Log repeats.
    /// </summary>
    private void SetStatus(GameStatus status)
    {
        if (Status == status)
        {
            return;
        }
        Status = status;
        Debug.Log("[GameCore] Status: " + status);
        if (OnGameStatusUpdate != null)
        {
            OnGameStatusUpdate(status);
        }
    }

    /// <summary>
    /// OnLogin passes null to clear a previous error message.
    /// </summary>
    private void SetMessage(string message, bool error = false)
    {
        LastMessage = message;
        if (OnMessageUpdate != null)
        {
            OnMessageUpdate(message, error);
        }
    }

    #region Connection

    // Fetches the server list and connects; once connected the pending login (by default a guest login to the login zone) runs.
    public void InitialiseAndConnect()
    {
        // Repeated calls while a connection is under way return early; the login queued by then is
        // sent when OnConnection arrives.
        if (Status == GameStatus.Connecting)
        {
            return;
        }
        // With no login queued, the default is a guest login to the login zone; a game login
        // queued by Login is kept.
        if (pendingLogin == null)
        {
            pendingLogin = new PendingLogin { zone = LoginZone };
        }
        // Already connected: send the queued login if nobody is logged in, else drop it because a
        // user already is, and leave the status unchanged.
        if (smartFox != null && smartFox.IsConnected)
        {
            if (LocalUser == null)
            {
                SendPendingLogin();
            }
            else
            {
                pendingLogin = null;
            }
            return;
        }
        SetStatus(GameStatus.Connecting);
        StartCoroutine(ConnectCoroutine());
    }

    public void ReconnectFromLoginScene()
    {
        // Replaces whatever login was queued with a guest login to the login zone.
        pendingLogin = new PendingLogin { zone = LoginZone };
        startMode = null;
        // When logged in, the logout goes first and OnLogout then sends the queued guest login.
        if (smartFox != null && smartFox.IsConnected && LocalUser != null)
        {
            smartFox.Send(new LogoutRequest());
            SetStatus(GameStatus.LoggingIn);
            return;
        }
        InitialiseAndConnect();
    }

    // Logs the current user in again (connecting first if needed), then enters a room as the mode says.
    public void Reconnect(TransitionRoomMode mode)
    {
        // Username and Password are only set when a game-zone login is sent, so a guest login
        // leaves the last game credentials in place.
        if (string.IsNullOrEmpty(Username))
        {
            Debug.LogError("[GameCore] Can't reconnect, nobody has logged in");
            SetStatus(GameStatus.FailedToConnect);
            return;
        }
        if (Login(GameZone, Username, Password))
        {
            // Set after Login returns because Login resets startMode to null.
            startMode = mode;
        }
    }

    private IEnumerator ConnectCoroutine()
    {
        List<GameServer> servers = null;
        string error = null;
        // The fetch reports through this callback, and the coroutine waits for it to finish before
        // reading either value.
        yield return StartCoroutine(GameServer.FetchInstancesCoroutine(gameVersion, (s, e) =>
        {
            servers = s;
            error = e;
        }));

        // A null or empty API answer falls back to the bundled list; only if that is empty too
        // does the connection fail.
        if (servers == null || servers.Count == 0)
        {
            Debug.LogWarning("[GameCore] No server list from the API (" + error + "), using " + ServerListResource);
            servers = LoadServerList();
        }
        if (servers.Count == 0)
        {
            Debug.LogError("[GameCore] No game server to connect to");
            SetStatus(GameStatus.FailedToConnect);
            yield break;
        }

        string preferred = PlayerPrefs.GetString(SelectedServerPrefKey, "");
        GameServer server = servers.Find(s => s.name == preferred) ?? servers[0];

        // The result comes back as a CONNECTION event, handled in OnConnection.
        CreateSmartFox();
        Log.TrackInfo("GameCore", "Connecting to server " + server.name + " at " + server.ip + ":" + server.port);
        smartFox.Connect(server.ip, server.port);
    }

    /// <summary>
    /// Each JSON array entry gives name, ip, port and onlinePlayers; a missing resource gives an
    /// empty list.
    /// </summary>
    public static List<GameServer> LoadServerList()
    {
        var servers = new List<GameServer>();
        var list = Resources.Load<TextAsset>(ServerListResource);
        if (list != null)
        {
            foreach (JSONNode node in JSON.Parse(list.text).AsArray)
            {
                servers.Add(new GameServer(node["name"], node["ip"], node["port"].AsInt, node["onlinePlayers"].AsInt));
            }
        }
        return servers;
    }

    /// <summary>
    /// Listeners are removed before the old connection is disconnected, so its closing fires no
    /// handler on this core; room events all go through ToRoom to the matching room handler.
    /// </summary>
    private void CreateSmartFox()
    {
        if (smartFox != null)
        {
            smartFox.RemoveAllEventListeners();
            smartFox.Disconnect();
        }
        smartFox = new SmartFox();
        smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
        smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
        smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
        smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
        smartFox.AddEventListener(SFSEvent.LOGOUT, OnLogout);
        smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        smartFox.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
        smartFox.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, evt => ToRoom(r => r.OnRoomVariableUpdate(evt)));
        smartFox.AddEventListener(SFSEvent.USER_ENTER_ROOM, evt => ToRoom(r => r.OnUserEnterRoom(evt)));
        smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, evt => ToRoom(r => r.OnUserExitRoom(evt)));
        smartFox.AddEventListener(SFSEvent.PUBLIC_MESSAGE, evt => ToRoom(r => r.OnUserChat(evt)));
        smartFox.AddEventListener(SFSEvent.OBJECT_MESSAGE, evt => ToRoom(r => r.OnObjectMessage(evt)));
    }

    private void OnConnection(BaseEvent evt)
    {
        // Success sends the queued login; failure leaves it queued and sets FailedToConnect.
        if ((bool)evt.Params["success"])
        {
            LastLostConnectionByKick = false;
            SetStatus(GameStatus.Connected);
            SendPendingLogin();
        }
        else
        {
            Debug.LogError("[GameCore] Connection to the server failed");
            SetStatus(GameStatus.FailedToConnect);
        }
    }

    private void OnConnectionLost(BaseEvent evt)
    {
        string reason = evt.Params["reason"] as string;
        Debug.LogWarning("[GameCore] Connection lost, reason=" + reason);
        // Any reason other than "kick" clears the flag, and OnConnection clears it again on the
        // next successful connection.
        LastLostConnectionByKick = reason == "kick";
        SetStatus(GameStatus.Disconnected);
        ToRoom(r => r.OnConnectionLost(evt));
    }

    public void CheckNetworkStatus(Action<bool> onResult)
    {
        if (onResult != null)
        {
            // Reports device reachability at once, without contacting any server.
            onResult(Application.internetReachability != NetworkReachability.NotReachable);
        }
    }

    // Asks the API whether the servers are in maintenance ({"maintenance": true}); no answer means no.
    public IEnumerator CheckApiIsInMaintenance(Action<bool> onResult)
    {
        WWW www = new WWW(gameVersion.aetherlightApiUrl + "/server/v" + gameVersion.ServerVersion + "/maintenance");
        yield return www;
        // Any request error, or a value other than the string "true", counts as not in
        // maintenance.
        bool inMaintenance = string.IsNullOrEmpty(www.error) && JSON.Parse(www.text)["maintenance"].Value == "true";
        if (onResult != null)
        {
            onResult(inMaintenance);
        }
    }

    public static void PopulateClientUpdatePanel(GenericNotificationPanel panel)
    {
        if (panel == null)
        {
            return;
        }
        // Without an instance the URL is null and the panel's button does nothing.
        string url = IsCreated ? Instance.gameVersion.aetherlightWebUrl : null;
        panel.Populate("Update needed", "A new version of the game is out. Please update to keep playing.", "Update",
            () => { if (!string.IsNullOrEmpty(url)) Application.OpenURL(url); }, false);
    }

    #endregion

    #region Login

    // Logs in to the login zone (a guest when no name is given) or the game zone (any other zone name).
    // Returns false when the login could not start (missing name or password, shown as the error message).
    public bool Login(string zone, string username, string password, Action<LoginResult> onResponse = null)
    {
        bool toGame = zone != LoginZone;
        // Only game-zone logins need a name and password; an empty name to the login zone is a
        // guest login.
        if (toGame && string.IsNullOrEmpty(username))
        {
            return RefuseLogin("Please enter your username.", onResponse);
        }
        if (toGame && string.IsNullOrEmpty(password))
        {
            return RefuseLogin("Please enter your password.", onResponse);
        }

        startMode = null;
        // A later call before sending replaces this login, including its onResponse.
        pendingLogin = new PendingLogin { zone = toGame ? GameZone : LoginZone, username = username, password = password, onResponse = onResponse };

        // Not connected: connect and send from OnConnection. Logged in: log out first and send
        // from OnLogout. Connected without a user: send now.
        if (smartFox == null || !smartFox.IsConnected)
        {
            InitialiseAndConnect();
        }
        else if (LocalUser != null)
        {
            SetStatus(GameStatus.LoggingIn);
            smartFox.Send(new LogoutRequest());
        }
        else
        {
            SendPendingLogin();
        }
        return true;
    }

    // A login refused before it reached the server answers as a failed one, so the login page takes input again.
    private bool RefuseLogin(string message, Action<LoginResult> onResponse)
    {
        // onResponse is called before Login returns false, and the status is left as it was.
        SetMessage(message, true);
        loginCallback = onResponse;
        FireLoginResponse(new LoginResult { Success = false, ErrorMessage = message });
        return false;
    }

    // Logs in with the saved credentials unless already in the game; returns once the game is ready or the login failed.
    public IEnumerator AutoLogin(string roomName)
    {
        // Already in the game zone means nothing to do; the loop below also ends at once if Login
        // refused empty saved credentials.
        if (LocalUser != null && smartFox.CurrentZone == GameZone)
        {
            yield break;
        }
        if (!Login(GameZone, SavedUsername, SavedPassword))
        {
            yield break;
        }
        Debug.Log("[GameCore] Auto login for room " + roomName);
        // Ends on Ready or on a failure status, including the Connected-with-nothing-queued state
        // that OnLoginError leaves after other refusals. Login always leaves Connecting or
        // LoggingIn first, so the loop cannot end on the state before the call.
        while (Status != GameStatus.Ready && Status != GameStatus.FailedToConnect && Status != GameStatus.Disconnected
               && Status != GameStatus.NeedsUpdate && Status != GameStatus.ActivationRequired
               && !(Status == GameStatus.Connected && pendingLogin == null))
        {
            yield return null;
        }
    }

    private void SendPendingLogin()
    {
        // Taken and cleared first, so a second call during the same login sends nothing.
        PendingLogin login = pendingLogin;
        pendingLogin = null;
        if (login == null || smartFox == null)
        {
            return;
        }

        if (login.zone == GameZone)
        {
            Username = login.username;
            Password = login.password;
        }
        loginCallback = login.onResponse;
        // Stops an earlier manager wait so it cannot set Ready on behalf of this new login.
        if (managersCoroutine != null)
        {
            StopCoroutine(managersCoroutine);
            managersCoroutine = null;
        }

        // An empty password is sent as "", otherwise the hash goes both in the request and in the
        // PASSWORD parameter.
        string hashedPassword = string.IsNullOrEmpty(login.password) ? "" : PasswordUtil.MD5Password(login.password);
        var parameters = new SFSObject();
        parameters.PutUtfString("PASSWORD", hashedPassword);
        parameters.PutUtfString("PLATFORM", Utils.Platform.ToString());
        parameters.PutUtfString("SERVER_VERSION", gameVersion.ServerVersion);
        parameters.PutUtfString("APP_VERSION", gameVersion.ApplicationVersion);

        // The server answers with LOGIN, handled in OnLogin, or LOGIN_ERROR, handled in
        // OnLoginError.
        SetStatus(GameStatus.LoggingIn);
        Log.TrackInfo("GameCore", "Logging in to zone=" + login.zone + " as " + (string.IsNullOrEmpty(login.username) ? "guest" : login.username));
        smartFox.Send(new LoginRequest(login.username ?? "", hashedPassword, login.zone, parameters));
    }

    private void OnLogout(BaseEvent evt)
    {
        // A logout sent so that a new login can start goes straight on to that login; any other
        // logout returns to Connected.
        if (pendingLogin != null)
        {
            SendPendingLogin();
        }
        else
        {
            SetStatus(GameStatus.Connected);
        }
    }

    private void OnLoginError(BaseEvent evt)
    {
        string message = evt.Params["errorMessage"] as string;
        short code = Convert.ToInt16(evt.Params["errorCode"]);
        Debug.LogWarning("[GameCore] Login refused (" + code + "): " + message);

        var result = new LoginResult { Success = false, errorCode = code, ErrorMessage = message };
        startMode = null;

        // Version and activation refusals get their own statuses; other refusals return to
        // Connected, and error code 43 leaves the message as it was.
        if (message == "ERROR_CLIENT_VERSION")
        {
            SetStatus(GameStatus.NeedsUpdate);
        }
        else if (message == "ERROR_NOT_ACTIVATED")
        {
            SetStatus(GameStatus.ActivationRequired);
        }
        else
        {
            SetStatus(GameStatus.Connected);
            if (code != 43)
            {
                SetMessage(string.IsNullOrEmpty(message) ? "Log in failed." : message, true);
            }
        }
        // Fired after the status changes, so listeners already see NeedsUpdate, ActivationRequired
        // or Connected.
        FireLoginResponse(result);
    }

    private void OnLogin(BaseEvent evt)
    {
        // Missing login data becomes an empty object, so the key checks below see nothing and
        // GetBool gives false.
        ISFSObject data = evt.Params["data"] as ISFSObject ?? new SFSObject();
        bool inGame = smartFox.CurrentZone == GameZone;
        var result = new LoginResult { Success = true, UserStatus = data.GetUtfString("USER_STATUS") };

        Log.TrackInfo("GameCore", "Logged in to zone=" + smartFox.CurrentZone + " as " + LocalUser.Name);
        SetMessage(null);

        // A login-zone login only prepares item definitions and answers; no managers, credentials
        // or start follow.
        if (!inGame)
        {
            // The login scene's avatars (customise, character select) need the item definitions.
            ItemManager.Instance.InitializeItemDefinitions();
            SetStatus(GameStatus.LoggedIn);
            FireLoginResponse(result);
            return;
        }

        if (data.ContainsKey("SERVER_TIME"))
        {
            // SERVER_TIME is Unix milliseconds, and the difference becomes serverTimeOffset for
            // CurrentTime.
            serverTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(data.GetLong("SERVER_TIME")).UtcDateTime - DateTime.UtcNow;
        }
        inactiveEpisodes = new List<EpisodeCode>();
        if (data.ContainsKey("INACTIVE_EPISODES"))
        {
            foreach (string code in data.GetUtfStringArray("INACTIVE_EPISODES"))
            {
                inactiveEpisodes.Add(StringUtil.ParseEnum<EpisodeCode>(code));
            }
        }

        // A server avatar variable wins, then the avatar already held, then a default chosen from
        // MainMenu.gender.
        PlayerAvatarConfig = LocalUser.ContainsVariable("avatar")
            ? AvatarConfig.ParseConfig(LocalUser.GetVariable("avatar").GetStringValue())
            : PlayerAvatarConfig ?? AvatarConfig.CreateDefault(MainMenu.gender != Gender.FEMALE.name);
        FillCharacterList(data);

        SavedUsername = Username;
        // The password is saved only while the remember option is on, else "" is stored.
        SavedPassword = RememberButton.usingRememberPassword ? Password : "";
        bool firstLogin = data.GetBool("FIRST_LOGIN");
        PlayerPrefs.SetInt(HasLoggedInPrefKey, 1);
        mechanics.Clear();
        // Room state kept in the other part of this class is reset for each game login.
        roomLockCount = 0;

        SetStatus(GameStatus.LoggedIn);
        TrackingManager.Instance.OnLogin(Username, CurrentTime);

        TransitionRoomMode? mode = startMode;
        // Read and cleared before the answer fires, so handlers start from a clear startMode.
        startMode = null;
        FireLoginResponse(result);

        // The game starts once a character was chosen (or on a reconnect), unless the intro or the code panel runs first.
        if (mode != null || MainMenu.inCharacterSelectScreen)
        {
            // The intro runs first on a first login, and its end starts the game; on a later login
            // StartGame runs now; with the trial ended, neither happens.
            if (firstLogin && result.UserStatus != TrialEndedStatus) // the intro's end starts the game
            {
                firstLoginResponseEvent.Fire(null);
            }
            else if (result.UserStatus != TrialEndedStatus)
            {
                StartGame(mode ?? TransitionRoomMode.GoToStartRoom);
            }
        }

        // Runs whether or not the game starts; StartGameCoroutine waits for the Ready this leads
        // to.
        InitialiseManagers(GameZone);
        SendUserVariablesUpdate(new SetUserVariablesRequest(new List<UserVariable>
        {
            new SFSUserVariable("spawnPointSet", false),
            new SFSUserVariable("battling", false)
        }));
    }

    private void FireLoginResponse(LoginResult result)
    {
        // Cleared before anything is called, so a handler that starts another login keeps the
        // callback SendPendingLogin sets for it.
        Action<LoginResult> callback = loginCallback;
        loginCallback = null;
        loginResponseEvent.Fire(result);
        if (callback != null)
        {
            callback(result);
        }
    }

    // The account's characters for the character select page: from the login data
    // (CHARACTERS: [{USERNAME, AVATAR, NAME, LEVEL, PROFESSION}]), else the user alone.
    private void FillCharacterList(ISFSObject data)
    {
        // The five lists are rebuilt on each game login and stay aligned by index through
        // AddCharacter.
        MainMenu.characters = new List<string>();
        MainMenu.avatars = new List<string>();
        MainMenu.character_names = new List<string>();
        MainMenu.character_levels = new List<int>();
        MainMenu.character_professions = new List<int>();

        ISFSArray characters = data.GetSFSArray("CHARACTERS");
        if (characters != null && characters.Count > 0)
        {
            for (int i = 0; i < characters.Count; i++)
            {
                ISFSObject c = characters.GetSFSObject(i);
                AddCharacter(c.GetUtfString("USERNAME"), c.GetUtfString("AVATAR"), c.GetUtfString("NAME"), c.GetInt("LEVEL"), c.GetInt("PROFESSION"));
            }
            return;
        }

        // The fallback single entry uses the user's variables, or the user name, level 1 and
        // profession None.
        User user = LocalUser;
        AddCharacter(user.Name, PlayerAvatarConfig.ToString(),
            user.ContainsVariable("charName") ? user.GetVariable("charName").GetStringValue() : user.Name,
            user.ContainsVariable("level") ? user.GetVariable("level").GetIntValue() : 1,
            user.ContainsVariable("profession") ? user.GetVariable("profession").GetIntValue() : (int)StatsManager.Profession.None);
    }

    private static void AddCharacter(string username, string avatar, string name, int level, int profession)
    {
        MainMenu.characters.Add(username);
        MainMenu.avatars.Add(avatar);
        MainMenu.character_names.Add(name);
        MainMenu.character_levels.Add(level);
        MainMenu.character_professions.Add(profession);
    }

    private void OnExtensionResponse(BaseEvent evt)
    {
        // Only ADMIN_MESSAGE is handled here; its TYPE string goes to AdminMessageEvent
        // subscribers.
        if ((string)evt.Params["cmd"] == "ADMIN_MESSAGE")
        {
            adminMessageEvent.Fire(((ISFSObject)evt.Params["params"]).GetUtfString("TYPE"));
        }
    }

    #endregion

    #region Managers and the start

    // (Re)loads the user's state from the server through every manager; the status becomes Ready when they all are.
    public void InitialiseManagers(string zone)
    {
        Log.TrackInfo("GameCore", "Initialising managers for zone=" + zone);
        if (managersCoroutine != null)
        {
            StopCoroutine(managersCoroutine);
        }
        // Started before the Init calls below; its first yield defers the readiness check until
        // after they run.
        managersCoroutine = StartCoroutine(WaitForManagersCoroutine());

        var requests = RequestManager.Instance;
        var tracking = TrackingManager.Instance;
        ItemManager.Instance.InitializeUserItems();
        StatsManager.Instance.Init();
        QuestManager.Instance.Init();
        PermissionManager.Instance.Reinit();
        EpisodeManager.Instance.Init();
        if (OnGlobalEpisodeDataUpdate != null)
        {
            // Listeners get a copy, so changes to it leave inactiveEpisodes untouched.
            OnGlobalEpisodeDataUpdate(new List<EpisodeCode>(inactiveEpisodes));
        }
        // Stops any region loading still running from an earlier login before starting it again.
        MapController.StopAllCoroutines();
        MapController.StartCoroutine(MapController.InitialiseRegionData());
    }

    private IEnumerator WaitForManagersCoroutine()
    {
        // StartCoroutine runs up to the first yield at once, so without this the check could see
        // readiness left over from a previous login.
        yield return null;
        float started = Time.unscaledTime;
        bool warned = false;
        while (!(ItemManager.Instance.IsReady && StatsManager.Instance.IsInitialized && QuestManager.Instance.ReadyForRoomLoad
                 && PermissionManager.Instance.Ready && EpisodeManager.Instance.Ready && BundleManager.Instance.IsInitialized))
        {
            // Warns once, after 10 s of unscaled time, naming each manager's flag, then keeps
            // waiting.
            if (!warned && Time.unscaledTime - started > 10f)
            {
                warned = true;
                Debug.LogWarning(string.Format("[GameCore] Still waiting for managers: items={0} stats={1} quests={2} permissions={3} episodes={4} bundles={5}",
                    ItemManager.Instance.IsReady, StatsManager.Instance.IsInitialized, QuestManager.Instance.ReadyForRoomLoad,
                    PermissionManager.Instance.Ready, EpisodeManager.Instance.Ready, BundleManager.Instance.IsInitialized));
            }
            yield return null;
        }
        managersCoroutine = null;
        // Ready is set only if the game login still stands; a disconnect or a switch to the login
        // zone during the wait leaves the status alone.
        if (Status == GameStatus.LoggedIn && smartFox.CurrentZone == GameZone)
        {
            SetStatus(GameStatus.Ready);
        }
    }

    public void StartGame()
    {
        StartGame(TransitionRoomMode.GoToStartRoom);
    }

    private void StartGame(TransitionRoomMode mode)
    {
        // A new start replaces one still waiting, so only the latest mode is used.
        if (startGameCoroutine != null)
        {
            StopCoroutine(startGameCoroutine);
        }
        startGameCoroutine = StartCoroutine(StartGameCoroutine(mode));
    }

    private IEnumerator StartGameCoroutine(TransitionRoomMode mode)
    {
        while (Status != GameStatus.Ready)
        {
            // Only Disconnected or FailedToConnect end the wait; any other status keeps waiting
            // for Ready.
            if (Status == GameStatus.Disconnected || Status == GameStatus.FailedToConnect)
            {
                startGameCoroutine = null;
                yield break;
            }
            yield return null;
        }
        startGameCoroutine = null;
        Log.TrackInfo("GameCore", "Starting the game, mode=" + mode);
        // Leaves the character select flag off and asks for the aether spawn before the room
        // transition begins.
        MainMenu.inCharacterSelectScreen = false;
        requiresAetherSpawn = true;
        BeginRoomTransition(mode);
    }

    public void Quit(bool toLoginScene)
    {
        Log.TrackInfo("GameCore", "Quit, toLoginScene=" + toLoginScene);
        // Returning to the login scene is left to TransitionManager and keeps the connection; a
        // full quit disconnects first.
        if (toLoginScene)
        {
            Transition.TransitionManager.GoToLoginScene();
            return;
        }
        if (smartFox != null)
        {
            smartFox.Disconnect();
        }
        Application.Quit();
    }

    #endregion
}
