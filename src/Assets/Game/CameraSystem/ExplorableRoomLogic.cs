/*
 * Drives an explorable game room on a SmartFox server: it loads the room, tracks what is in it,
 * and reacts to server events while the player is there. InitialiseCoroutine runs a fixed sequence
 * that reports a rising progress value from 0 to 1. That sequence places the nav-mesh collider,
 * downloads and spawns props, creates the local player and camera, and publishes the player's
 * position as user variables. It then builds mobs from room variables, spawns the other users, and
 * waits for props, quests and the avatar to finish. Afterwards the SFS listener methods and Update
 * keep remote players, mobs and chat in step, through the shared props, mobs and remotePlayers
 * dictionaries and the Initialised flag.
 */
using Bundles;
using InteractionSystem.Manager;
using InteractionSystem.Triggers;
using Item;
using QuestSystem;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Transition;
using UnityEngine;

public class ExplorableRoomLogic : MonoBehaviour, IRoom
{
    #region Synchronisation Constants

    /// <summary>
    /// Progress checkpoints reported through onProgressChange, in the order the initialise steps
    /// reach them. Each lies between 0 and 1, and each later checkpoint is larger, so the bar only
    /// moves forward. Steps with progress of their own fill the span between two checkpoints; for
    /// example, prop downloads fill 0.1 to 0.6.
    /// </summary>
    private const float NavMeshSpawnedProgress = 0.1f;
    private const float PropsLoadedProgress = 0.6f;
    private const float PlayerInitialisedProgress = 0.8f;
    private const float PropsInitialisedProgress = 0.85f;
    private const float QuestsCheckedProgress = 0.9f;
    private const float LocalPlayerReadyProgress = 1;

    #endregion Synchronisation Constants

    /// <summary>
    /// Avatars of other users, keyed by SFS user name. SpawnRemotePlayer adds entries,
    /// RemoveRemotePlayer deletes them, and the chat and user-variable handlers look them up by
    /// sender name.
    /// </summary>
    private Dictionary<string, RemotePlayer> remotePlayers = new Dictionary<string, RemotePlayer>();

    /// <summary>
    /// Mob GameObjects keyed by the room variable name they were built from, such as one starting
    /// with "mob", so a later update to that variable finds the same object.
    /// </summary>
    private Dictionary<string, GameObject> mobs = new Dictionary<string, GameObject>();
    /// <summary>
    /// Spawned props keyed by propKey. InitialiseCoroutine replaces it with a fresh dictionary
    /// before spawning. DeactivateProp removes entries, so a deactivated prop no longer counts as
    /// present for FindProp or ChangePropActive.
    /// </summary>
    private Dictionary<string, Prop> props = new Dictionary<string, Prop>();

    private string PreviousChat;
    private bool SlashPressed = false;

    private bool _instance = false;
    /// <summary>
    /// Static handle to the live room logic, set in Awake and cleared in OnDestroy; OnUserChat
    /// reaches the local player through it.
    /// </summary>
    public static ExplorableRoomLogic instance;
    private SFSRoom room;

    public string musicID;

    public LocalPlayer localPlayer;
    public AvatarListenerAdjustment listener;
    [HideInInspector]
    public Transform listenerParentOverride;
    public RoomTerrain roomTerrain;
    public ExplorableRoomCamera playerCamera;
    private Transform mobRootTrans;

    public bool SupressSideQuests { get; private set; }
    public RoomDefinition ActiveRoom { get; private set; }
    public string RoomConfigKey { get; private set; }
    public string ServerRoomName { get; private set; }
    public string SpawnPoint { get; private set; }
    public bool IsInstance { get; private set; }

    protected Mesh navMesh;
    protected MeshCollider navMeshCollider;

    public Dictionary<string, GameObject> Mobs { get { return mobs; } }

    public RoomFogController fogController;
    private ExplorableRoomLoader configLoader;
    private Transform rootProp;

    /// <summary>
    /// With no type names, returns every stored value, including any null ones. With type names,
    /// keeps only non-null props whose prefabName is among them; for example, passing "Door"
    /// returns only props spawned from the Door prefab.
    /// </summary>
    public List<Prop> GetAllProps(params string[] includeOnlyTheseTypes)
    {
        var returnValue = new List<Prop>();

        if (includeOnlyTheseTypes == null || includeOnlyTheseTypes.Length == 0)
        {
            returnValue.AddRange(props.Values);
        }
        else
        {
            foreach (var kvp in props)
            {
                if (kvp.Value == null)
                    continue;

                if (includeOnlyTheseTypes.Contains(kvp.Value.prefabName))
                    returnValue.Add(kvp.Value);
            }
        }

        return returnValue;
    }

    void Awake()
    {
        // Registered here so other code can reach the room before InitialiseCoroutine has run.
        instance = this;

        fogController = this.gameObject.GetComponentInChildren<RoomFogController>();

        // Only logs when no RoomFogController exists in the children; fogController then stays
        // null.
        if (!fogController)
        {
            Debug.Log("[FOG] Added Fog Controller with default values");
        }
    }

    private void OnDestroy()
    {
        instance = null;
        // Reset so that no coroutine waiting on Initialised, nor any SFS handler, treats a
        // destroyed room as ready.
        Initialised = false;

        if (navMesh)
        {
            Destroy(navMesh);
        }
    }

    /// <summary>
    /// Becomes true partway through InitialiseCoroutine, after mobs are built and before remote
    /// players are spawned. The SFS handlers, Update and the prop-activation coroutines all gate on
    /// it.
    /// </summary>
    public bool Initialised { get; private set; }

    public bool IsReady { get { return Initialised; } }

    /// <summary>
    /// Builds the room step by step, yielding between steps so a loading screen can show progress.
    /// It stops early, leaving Initialised false, if no RoomDefinition is given or no SFS room has
    /// been joined. The order matters: props need their bundles before spawning, user variables
    /// need the spawned player's transform, and remote players need Initialised set first.
    /// </summary>
    public System.Collections.IEnumerator InitialiseCoroutine(ExplorableRoomTransitionData data, ExplorableRoomLoader configLoader, RoomDefinition roomDefinition, Action<float> onProgressChange)
    {
        onProgressChange(0);
        this.configLoader = configLoader;

        SpawnPoint = data.SpawnPointKey;
        RoomConfigKey = data.RoomConfigKey;
        ServerRoomName = data.ServerRoomName;
        IsInstance = data.IsInstance;
        // Side quests are suppressed in instanced rooms, except those whose room key contains
        // "NML_BeachEngine".
        SupressSideQuests = data.IsInstance && !data.RoomKey.Contains("NML_BeachEngine");
        musicID = this.configLoader.MusicID;
        ActiveRoom = roomDefinition;

        if (ActiveRoom == null)
        {
            Debug.LogError("NO ACTIVE ROOM CONNECTED!");
            yield break;
        }

        // Initialise NavMesh.
        Log.TrackInfo($"[{GetType().Name}] Spawning nav mesh");
        // The nav mesh is placed on a plain MeshCollider child so RayCastNavmesh can hit-test it
        // without any other physics component.
        GameObject navMeshGO = new GameObject("navMeshRaycaster");
        navMeshGO.transform.parent = transform;
        navMeshCollider = navMeshGO.AddComponent<MeshCollider>();
        navMeshCollider.sharedMesh = roomDefinition.navmesh;
        yield return 0;
        onProgressChange(NavMeshSpawnedProgress);

        // Initialise Prop data and bundles.
        Log.TrackInfo($"[{GetType().Name}] Loading props");
        var propNodes = configLoader.config.GetNodesOfType("prop");
        // Download progress runs from 0 to 1 and is mapped into the 0.1 to 0.6 span; for example,
        // 0.4 reports 0.1 + 0.4 × 0.5 = 0.3.
        var loadPropBundles = LoadPropBundles(propNodes, progress => onProgressChange(NavMeshSpawnedProgress + (progress * 0.5f)));
        while (loadPropBundles.MoveNext())
            yield return loadPropBundles.Current;
        onProgressChange(PropsLoadedProgress);

        // Initialise the local player.
        Log.TrackInfo($"[{GetType().Name}] Initialising local player");
        // A spawn point key is used only in PointKey mode; otherwise null makes SpawnLocalPlayer
        // place the player at data.SpawnPosition.
        string spawnPoint = data.Mode == ExplorableRoomTransitionData.SpawnMode.PointKey ? data.SpawnPointKey : null;
        SpawnLocalPlayer(spawnPoint, data.SpawnPosition);
        // Waits for GameCore to receive the player's avatar config before reporting the player as
        // initialised.
        while (Singleton<GameCore>.Instance.PlayerAvatarConfig == null)
            yield return null;

        onProgressChange(PlayerInitialisedProgress);

        // Apply render settings.
        Log.TrackInfo($"[{GetType().Name}] Applying render settings");
        var renderSetting = FindObjectOfType<RenderSettingsDef>();

        if (renderSetting)
        {
            renderSetting.ApplyRenderSettings();
        }
        else
        {
            Debug.LogError($"[{GetType().Name}] No render settings found for {RoomKey}");
        }

        // Initialised UI.
        Log.TrackInfo($"[{GetType().Name}] Initialising UI");
        bool waitingForUI = true;
        // The UI is built by its own coroutine, and the callback clears the flag, so this method
        // waits until the panels exist before using them.
        StartCoroutine(UIGamePanelManager.InstantiateUICoroutine(true, delegate () { waitingForUI = false; }));

        while (waitingForUI)
            yield return null;

        // Input that falls through the UI is sent to the local player object.
        UICamera.fallThrough = localPlayer.gameObject;

        // Initialise Props.
        Log.TrackInfo($"[{GetType().Name}] Initialising props");
        // Rules must be in PropManager before SpawnProps runs, because SpawnProp registers each
        // prop with its rule through AddPropToRule.
        LoadPropManagerRules(configLoader.config.GetFirstNodeOfType("rules"));
        LoadUserRules(configLoader.userConfig.GetNodesOfType("rule"));

        // Parent for every dynamically spawned prop. LoadQuestPropsCoroutine waits until this
        // exists before spawning quest props.
        rootProp = new GameObject("DynamicProps").transform;

        props = new Dictionary<string, Prop>();

        PropManager.Instance.ClearDialogue();
        SpawnProps(propNodes.ToArray());

        onProgressChange(PropsInitialisedProgress);

        // Instantiate Mobs
        Log.TrackInfo($"[{GetType().Name}] Checking last joined SFS room");
        room = (SFSRoom)Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom;

        if (room == null)
        {
            Debug.LogError($"[{GetType().Name}] No last joined SFS room!");
            yield break;
        }

        Log.TrackInfo($"[{GetType().Name}] Sending local user variables");
        var playerPosition = localPlayer.transform.position;
        var playerRotation = localPlayer.transform.rotation;

        // Publishes this player's position, yaw and flags so other clients can spawn a matching
        // remote player. spawnPointSet is the flag their spawning code checks before doing so.
        var playerVars = new List<UserVariable>
        {
            new SFSUserVariable("x", (double)playerPosition.x),
            new SFSUserVariable("y", (double)playerPosition.y),
            new SFSUserVariable("z", (double)playerPosition.z),
            new SFSUserVariable("rot", (double)playerRotation.eulerAngles.y),
            new SFSUserVariable("spawnPointSet", true),
            new SFSUserVariable("battling", false)
        };

        Singleton<GameCore>.Instance.SendUserVariablesUpdate(new SetUserVariablesRequest(playerVars));

        Log.TrackInfo($"[{GetType().Name}] Initialising mobs from room variables");
        mobRootTrans = new GameObject("Mobs").transform;

        ICollection<RoomVariable> roomVarCollection = room.GetVariables();
        // Only room variables whose names start with "mob" build mobs here. Those starting with
        // "battle" are just logged.
        foreach (RoomVariable roomVar in roomVarCollection)
        {
            if (roomVar.Name.StartsWith("battle"))
            {
                Debug.Log("BATTLE ROOM VARIABLE: " + roomVar.GetStringValue());
                Debug.LogError("These battles deprecated");
            }

            if (roomVar.Name.StartsWith("mob"))
            {
                Debug.Log("MOB ROOM VARIABLE: " + roomVar.GetStringValue());
                UpdateMobFromVar(roomVar.Name);
                continue;
            }
        }

        // Set before the remote-player loop because SpawnRemotePlayer returns without doing
        // anything while Initialised is false.
        Initialised = true;

        Log.TrackInfo($"[{GetType().Name}] Spawning remote players");
        foreach (User user in room.UserList)
        {
            if (user != Singleton<GameCore>.Instance.LocalUser)
            {
                // Users who have not yet set spawnPointSet are skipped; OnUserVariableUpdate
                // spawns them once they publish it.
                if (user.ContainsVariable("spawnPointSet") && user.GetVariable("spawnPointSet").GetBoolValue())
                {
                    // Falls back to (0, 1, 0) unless all three of x, y and z exist. Yaw defaults
                    // to 0 when rot is missing.
                    Vector3 spawnPos = new Vector3(0, 1, 0);
                    if (user.ContainsVariable("x") && user.ContainsVariable("y") && user.ContainsVariable("z"))
                    {
                        spawnPos.x = (float)user.GetVariable("x").GetDoubleValue();
                        spawnPos.y = (float)user.GetVariable("y").GetDoubleValue();
                        spawnPos.z = (float)user.GetVariable("z").GetDoubleValue();
                    }

                    float rot = 0;
                    if (user.ContainsVariable("rot"))
                    {
                        rot = (float)user.GetVariable("rot").GetDoubleValue();
                    }

                    SpawnRemotePlayer((SFSUser)user, spawnPos, Quaternion.Euler(0, rot, 0));

                    // A user already in battle is spawned but hidden, along with their label,
                    // until OnUserVariableUpdate sees battling turn false.
                    if (user.GetVariable("battling").GetBoolValue())
                    {
                        if (remotePlayers[user.Name].playerLabel != null)
                            remotePlayers[user.Name].playerLabel.gameObject.SetActive(false);
                        remotePlayers[user.Name].gameObject.SetActive(false);
                    }
                }
            }
        }

        // Wait for props to be initialised.
        Log.TrackInfo($"[{GetType().Name}] Waiting for prop initialisation");
        float percentPropsInitialised;
        // Loops each frame until every prop with a state machine reports initialised. Meanwhile
        // the partial share is mapped into 0.8 to 0.85; for example, 0.5 reports 0.825.
        while (!ArePropsInitialised(props, out percentPropsInitialised))
        {
            onProgressChange(PlayerInitialisedProgress + (percentPropsInitialised * (PropsInitialisedProgress - PlayerInitialisedProgress)));
            yield return null;
        }

        // Process room entered quest event.
        bool waitingForQuests = true;

        Log.TrackInfo($"[{GetType().Name}] Starting quest check");
        // The RoomEntered event carries the room config key, so quests waiting on this room can
        // advance before the asynchronous check below.
        var roomEntered = new QuestSystem.QuestEvent("RoomEntered", null);
        roomEntered.Key = RoomConfigKey;
        QuestSystem.QuestManager.Instance.ProcessEvent(roomEntered);

        QuestManager.Instance.CheckQuestsAsync(delegate ()
        {
            waitingForQuests = false;
        });

        // Wait for a quest check to finish.
        Log.TrackInfo($"[{GetType().Name}] Wating for quest check");
        while (waitingForQuests)
            yield return null;

        onProgressChange(QuestsCheckedProgress);

        // Wait for the local player to finish loading.
        Log.TrackInfo($"[{GetType().Name}] Waiting for local player avatar");
        // Maps the avatar's download progress into 0.9 to 1; for example, 0.5 reports 0.95. The
        // handler is unsubscribed once the avatar is ready, so later downloads do not move this
        // room's bar.
        var onLocalAvatarProgressChange = new Action<float>(p => onProgressChange(QuestsCheckedProgress + (p * (LocalPlayerReadyProgress - QuestsCheckedProgress))));
        localPlayer.avatar.OnPcDownloadProgressChange.Subscribe(onLocalAvatarProgressChange);
        while (!localPlayer.avatar.Ready)
            yield return null;
        localPlayer.avatar.OnPcDownloadProgressChange.Unsubscribe(onLocalAvatarProgressChange);
        onProgressChange(LocalPlayerReadyProgress);

        yield return null;

        // Camera settings are applied only after the camera has finished its own initialisation,
        // which is why render settings are looked up a second time.
        yield return StartCoroutine(playerCamera.InitialiseCoroutine());

        // Apply camera render settings.
        renderSetting = FindObjectOfType<RenderSettingsDef>();

        if (renderSetting)
        {
            renderSetting.ApplyCameraSettings(playerCamera.cam);
        }
        else
        {
            Debug.LogError($"[{GetType().Name}] No render settings found for {RoomKey}");
        }

        // Find listener
        listener = FindObjectOfType<AvatarListenerAdjustment>();
        // When no listener exists, one is created but not stored. Update finds it again on its
        // next pass.
        if (listener == null)
        {
            AvatarListenerAdjustment.Create();
        }

        if (StatsManager.Instance.WantsToLevelUp())
        {
            StartCoroutine(ShowLevelUpOnLoadCoroutine());
        }

        QuestSystem.QuestManager.Instance.OfferCharacterSidequest(true);
    }

    /// <summary>
    /// Starts loading and spawning the props listed in a quest's config; onComplete runs after they
    /// are spawned.
    /// </summary>
    public void LoadQuestPropsAsync(string questKey, Action onComplete)
    {
        StartCoroutine(LoadQuestPropsCoroutine(questKey, onComplete));
    }

    private IEnumerator LoadQuestPropsCoroutine(string questKey, Action onComplete)
    {
        configLoader.LoadRoomQuest(questKey);

        // Waits both for the quest config and for rootProp, because spawning needs the
        // DynamicProps parent that InitialiseCoroutine creates.
        while (!configLoader.IsQuestLoaded || rootProp == null)
            yield return 0;

        var propNodes = configLoader.questConfig.GetNodesOfType("prop").ToArray();

        yield return StartCoroutine(LoadPropBundles(propNodes));
        SpawnProps(propNodes);

        if (onComplete != null)
            onComplete();
    }

    /// <summary>
    /// Turns prop nodes into a list of distinct bundle keys. The HashSet means ten nodes using the
    /// same prefab add one key. Nodes with isActive set to false, and prefabs with no bundle key,
    /// are left out. A null sequence gives an empty list.
    /// </summary>
    private static List<BundleKey> ToActiveBundleKeyList(IEnumerable<XMLNode> nodes)
    {
        var propPrefabKeys = new HashSet<BundleKey>();

        if (nodes != null)
        {
            foreach (XMLNode node in nodes)
            {
                if (node.GetBoolean("isActive", defaultValue: true))
                {
                    BundleKey propKey = Prop.CreateBundleKey(node.GetString("prefab"));

                    if (propKey != null)
                        propPrefabKeys.Add(propKey);
                }
            }
        }

        return propPrefabKeys.ToList();
    }

    /// <summary>
    /// Downloads every active prop bundle in batches of 25, waiting for one batch to finish before
    /// starting the next. onProgressChange is optional and receives values from 0 to 1, ending at
    /// exactly 1.
    /// </summary>
    private IEnumerator LoadPropBundles(IEnumerable<XMLNode> nodes, Action<float> onProgressChange = null)
    {
        if (onProgressChange != null)
            onProgressChange(0);

        List<BundleKey> propBundleKeys = ToActiveBundleKeyList(nodes);

        UnityEngine.Debug.Log($"[ExrLogic] Loading {propBundleKeys.Count} unique prop bundle(s)");

        // Download everything manually rather than through CacheAndDo, batching
        // the requests to avoid getting limited by the server when making many
        // requests in quick succession.
        var batchedPropBundleKeys = new List<IList<BundleKey>>();
        // For example, 60 keys make batches of 25, 25 and 10, with GetRange's count capped by the
        // keys that remain.
        for (var i = 0; i < propBundleKeys.Count; i += 25)
            batchedPropBundleKeys.Add(propBundleKeys.GetRange(i, Math.Min(25, propBundleKeys.Count - i)));

        var numLoaded = 0f;
        var completeProgress = 0f;
        foreach (var batch in batchedPropBundleKeys)
        {
            foreach (var key in batch)
                Bundles.BundleManager.Instance.StartDownload(key, Requests.RequestType.RoomPropBundle);

            var allDownloaded = false;
            // Polls every frame. A key that is neither downloaded nor downloading does not count
            // toward progress and does not hold up the batch; only keys still downloading keep it
            // waiting.
            while (!allDownloaded)
            {
                yield return null;
                allDownloaded = true;
                var numDownloaded = 0f;
                var batchProgress = 0f;
                foreach (var key in batch)
                {
                    if (Bundles.BundleManager.Instance.IsAssetDownloadedOrDownloading(key))
                    {
                        if (!Bundles.BundleManager.Instance.IsAssetDownloaded(key))
                        {
                            allDownloaded = false;
                        }

                        ++numDownloaded;
                        batchProgress += Bundles.BundleManager.Instance.GetDownloadProgress(key);
                    }
                }

                // Dividing by the total key count rather than the batch size makes each batch add
                // its share on top of completeProgress. For example, 25 keys at half progress out
                // of 60 give 12.5 / 60 ≈ 0.21.
                batchProgress /= propBundleKeys.Count;

                if (onProgressChange != null)
                    onProgressChange(completeProgress + batchProgress);
            }

            // numLoaded grows by the smaller of the total count and 25 for each batch; with 60
            // keys, completeProgress after the first batch is 25 / 60 ≈ 0.42.
            numLoaded += Mathf.Min(propBundleKeys.Count, 25);
            completeProgress = numLoaded / propBundleKeys.Count;
        }

        if (onProgressChange != null)
            onProgressChange(1);
    }

    /// <summary>
    /// Spawns each active node and then passes the prefab names of those nodes to
    /// LoadPropDefnitions, including nodes whose spawn failed inside SpawnProp.
    /// </summary>
    private void SpawnProps(params XMLNode[] nodes)
    {
        var propNames = new List<string>();

        foreach (XMLNode node in nodes)
        {
            if (node.GetBoolean("isActive", defaultValue: true))
            {
                string propTypeName = node.GetString("prefab");
                SpawnProp(node, propTypeName);
                propNames.Add(propTypeName);
            }
        }

        configLoader.LoadPropDefnitions(propNames);
    }

    /// <summary>
    /// Instantiates one prop from its already downloaded bundle and registers it. Every failure is
    /// logged and returns without throwing, so one bad prop does not stop the rest of SpawnProps.
    /// </summary>
    private void SpawnProp(XMLNode node, string propType)
    {
        try
        {
            BundleKey bundleKey = Prop.CreateBundleKey(propType);

            if (bundleKey == null)
            {
                Debug.LogError($"[Exr.SpawnProp] Failed to spawn prop of type=\"{propType}\" before loading it, bundle key was null");
                return;
            }

            // Checks the config key before loading so a node that is already spawned, such as one
            // reactivated twice, is not instantiated again.
            if (props.ContainsKey(node.GetString("key")))
            {
                Debug.LogWarning($"[Exr.SpawnProp] Failed to spawn prop of type=\"{propType}\" before loading it, prop instance with key=\"{node.GetString("key")}\" already exists");
                return;
            }

            Prop prop = Bundles.BundleManager.Instance.GetSingleAsset<Prop>(bundleKey);
            if (prop == null)
            {
                Debug.LogError($"[Exr.SpawnProp] Failed to spawn prop of type=\"{propType}\", bundle did not contain a Prop");
                return;
            }

            // Setting up the prop may give it its final propKey, so the duplicate check is
            // repeated below, and any extra copy is destroyed.
            Prop.InitialiseWithUserXml(rootProp, prop, node, RoomConfigKey);

            if (props.ContainsKey(prop.propKey))
            {
                Debug.LogError($"[Exr.SpawnProp] Failed to spawn prop of type=\"{propType}\" after loading it, prop instance with key=\"{prop.propKey}\" already exists");
                Destroy(prop.gameObject);
                return;
            }

            props.Add(prop.propKey, prop);

            if (prop.ruleTypeToFollow != InteractionSystem.Manager.Rules.Rule.RuleType.None)
            {
                PropManager.Instance.AddPropToRule(prop);
            }

            if (prop.Npc != null)
            {
                // NPC props have their next character quest precached so talking to them does not
                // wait on a download.
                QuestManager.Instance.PrecacheNextCharacterQuest(prop.propKey, false);
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex, this);
        }
    }

    /// <summary>
    /// Counts props with a state machine as they are visited and stops at the first one not yet
    /// initialised. The share reported is the initialised count over all props, including null ones
    /// and those with no state machine. For example, 4 initialised before the first pending one,
    /// out of 10, gives 0.4. An empty dictionary returns true with 1.
    /// </summary>
    private static bool ArePropsInitialised(Dictionary<string, Prop> props, out float percentPropsInitialised)
    {
        // Track the total number of props and the number that are already initialised for use in
        // reporting progress.
        var numberOfProps = props.Count;
        var alreadyInitialised = 0;

        foreach (var kvp in props)
        {
            if (kvp.Value != null && kvp.Value.stateMachine)
            {
                if (!kvp.Value.stateMachine.IsInitialised)
                {
                    percentPropsInitialised = (float)alreadyInitialised / numberOfProps;
                    return false;
                }

                ++alreadyInitialised;
            }
        }

        percentPropsInitialised = 1;
        return true;
    }

    /// <summary>
    /// Creates a PropManager GameObject and one child per "rule" node, keeping only rules that
    /// FromXML reports as valid. A null node returns an empty list before anything is created.
    /// </summary>
    public static List<InteractionSystem.Manager.Rules.Rule> AddPropManagerRulesToScene(XMLNode propManagerRulesNode)
    {
        var returnList = new List<InteractionSystem.Manager.Rules.Rule>();

        if (propManagerRulesNode == null)
        {
            return returnList;
        }

        var propMan = ExplorableRoomContents.AddPropManagerGO();

        var nodes = propManagerRulesNode.GetNodesOfType("rule");
        if (nodes == null)
            return returnList;

        foreach (var node in nodes)
        {
            var ruleGO = new GameObject("UninitialisedRule");
            ruleGO.transform.parent = propMan.transform;
            var rule = InteractionSystem.Manager.Rules.Rule.FromXML(node, ruleGO);
            if (rule)
            {
                returnList.Add(rule);
            }
        }

        return returnList;
    }

    private static void LoadPropManagerRules(XMLNode propManagerRulesNode)
    {
        // Old rules are cleared first so rules from a previously loaded room do not carry over.
        PropManager.Instance.ClearRules();
        var ruleCollection = AddPropManagerRulesToScene(propManagerRulesNode);
        if (ruleCollection.Count > 0)
        {
            PropManager.Instance.AddRules(ruleCollection);
        }
    }

    /// <summary>
    /// Applies the user's saved rule state on top of the room rules, so it must run after
    /// LoadPropManagerRules.
    /// </summary>
    private void LoadUserRules(IEnumerable<XMLNode> ruleNodes)
    {
        if (ruleNodes == null)
        {
            return;
        }

        foreach (var userRule in ruleNodes)
        {
            PropManager.Instance.UpdateRuleFromUserXml(userRule);
        }
    }

    /// <summary>
    /// Waits one second, adds one CUR_RP item, then waits two more seconds before asking the UI to
    /// show the next queued panel.
    /// </summary>
    private IEnumerator ShowLevelUpOnLoadCoroutine()
    {
        yield return new WaitForSeconds(1);
        ItemManager.Instance.AddItem("CUR_RP", 1);
        yield return new WaitForSeconds(2);
        UIGamePanelManager.Instance.TryToShowNextInStack();
    }

    /// <summary>
    /// Changes a spawned prop at once. If the prop is not spawned, the state is written into its
    /// config node instead, so it takes effect when the prop is spawned from that node.
    /// </summary>
    public void ChangePropState(string propKey, string state)
    {
        Debug.Log($"[Exr.ChangePropState] Changing prop with key [{propKey}] to state [{state}]");
        Prop prop = FindProp(propKey);

        if (prop != null)
        {
            prop.ChangeState(state);
            return;
        }
        Log.TrackInfo($"[Exr.ChangePropState] Can't change state of prop with key [{propKey}], prop not found");
        StartCoroutine(ChangeConfigPropState(propKey, state));
    }

    private IEnumerator ChangeConfigPropState(string key, string state)
    {
        // Waits for Initialised, because configLoader's prop nodes are only relied on after the
        // room is built.
        while (!Initialised)
            yield return 0;

        XMLNode node = configLoader.GetPropNode(key);

        if (node != null)
        {
            node.SetAttribute("state", state);
        }
        else
        {
            Debug.LogError($"[Exr.ChangeConfigPropState] Can't set prop with key [{key}] to state [{state}], prop doesn't exist in config");
        }
    }

    /// <summary>
    /// Only acts on a change. Deactivating a missing prop, or activating one already spawned, does
    /// nothing.
    /// </summary>
    public void ChangePropActive(string propKey, bool isActive)
    {
        Prop prop = FindProp(propKey);

        if (prop != null)
        {
            if (!isActive)
                DeactivateProp(prop);
        }
        else
        {
            if (isActive)
                StartCoroutine(ActivateProp(propKey));
        }
    }

    private void DeactivateProp(Prop prop)
    {
        Log.TrackInfo($"[Exr.DeactivateProp] Deactivating prop with key [{prop.propKey}]");

        // The prop is told it is inactive, dropped from props, and then its GameObject is
        // disabled; it stays in the scene but can no longer be found by key.
        prop.SetActive(false);

        props.Remove(prop.propKey);
        prop.gameObject.SetActive(false);
    }

    private IEnumerator ActivateProp(string propKey)
    {
        while (!Initialised)
            yield return 0;

        Log.TrackInfo($"[Exr.ActivateProp] Activating prop with key [{propKey}]");
        XMLNode propNode = configLoader.GetPropNode(propKey);

        if (propNode == null)
        {
            Debug.LogError($"[Exr.ActivateProp] Can't activate prop, no config found for prop key [{propKey}]");
            yield break;
        }

        // Removing isActive makes SpawnProps read its default of true, so the node is no longer
        // skipped.
        propNode.RemoveAttribute("isActive");
        string propType = propNode.GetString("prefab");

        BundleKey bundleKey = Prop.CreateBundleKey(propType);

        if (bundleKey == null)
        {
            Debug.LogError($"[Exr.ActivateProp] Can't activate prop, prefab config not found for prop type [{propType}]");
            yield break;
        }

        // This single bundle is fetched at the highest request priority before spawning, unlike
        // the batched downloads used at load time.
        yield return StartCoroutine(Bundles.BundleManager.Instance.CacheAndDo(bundleKey, requestType: Requests.RequestType.DefaultHighest));

        SpawnProps(propNode);
    }

    /// <summary>
    /// Fires every TriggerSignal with a matching name in each prop's current state only; triggers
    /// in other states of a prop ignore the signal.
    /// </summary>
    public void ProcessPropSignal(string signalName)
    {
        foreach (Prop prop in props.Values)
        {
            if (prop != null && prop.stateMachine != null)
            {
                foreach (Trigger trigger in prop.stateMachine.CurrentState.Triggers)
                {
                    if (trigger is TriggerSignal && (trigger as TriggerSignal).signalName.Equals(signalName))
                    {
                        Debug.Log("Triggering Signal [" + signalName + "]");
                        trigger.TriggerActions(prop);
                    }
                }
            }
        }
    }

    private void Update()
    {
        if (!Initialised)
            return;

        // The chat panel counts as open whenever it exists under the UI manager, so null means
        // closed.
        var chatPanel = UIGamePanelManager.Instance.GetComponentInChildren<UIChatPanel>();

        // Only one branch of this chain runs per frame, and Return takes precedence over Slash,
        // Escape and the mouse button.
        if (Input.GetKeyUp(KeyCode.Return))
        {
            if (chatPanel == null)
            {
                UIChatPanel.TryOpenChat(true, Input.GetKeyUp(KeyCode.Slash));
            }
        }
        else if (Input.GetKeyUp(KeyCode.Slash))
        {
            if (chatPanel == null)
            {
                UIChatPanel.TryOpenChat(true, Input.GetKeyUp(KeyCode.Slash));
                // The panel may not exist until a later frame, so SlashPressed carries the slash
                // over until the panel appears and its input can be set to "/".
                SlashPressed = true;
            }
        }
        else if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (chatPanel != null)
            {
                chatPanel.chatInput.value = "";
                chatPanel.Hide();
            }
        }
        else if (Input.GetMouseButtonDown(0))
        {
            // A left click while chat is open clears the input, tells the panel it changed, and
            // hides it.
            if (chatPanel != null)
            {
                chatPanel.chatInput.value = "";
                chatPanel.OnInputChange();
                chatPanel.Hide();
            }
        }
        else if (SlashPressed)
        {
            if (chatPanel != null)
            {
                SlashPressed = false;
                chatPanel.chatInput.value = "/";
                chatPanel.OnInputChange();
            }
        }

        // Synchronise listeners with local player position or a override.
        if (listener == null)
        {
            listener = FindObjectOfType<AvatarListenerAdjustment>();

            if (listener == null)
            {
                listener = AvatarListenerAdjustment.Create();
            }
        }

        if (listenerParentOverride)
            listener.KeepAttachedToObject(listenerParentOverride);
        else
            listener.KeepAttachedToPlayer(localPlayer.transform);
    }

    /// <summary>
    /// Loads the player and camera prefabs from Resources. A null, empty or "custom" spawn point
    /// uses pos directly; any other key is looked up in the active room, and both position and
    /// rotation come from that point.
    /// </summary>
    private void SpawnLocalPlayer(string spawnPoint, Vector3 pos)
    {
        Debug.Log($"Spawning local player at {spawnPoint}");
        GameObject playerObj = (GameObject)Instantiate(Resources.Load("Prefabs/Player"));

        if (string.IsNullOrEmpty(spawnPoint) || spawnPoint.Equals("custom"))
        {
            playerObj.transform.position = pos;
            Debug.Log($"[{GetType().Name}] Spawning local player at {pos}");
        }
        else
        {
            Transform spawn = ActiveRoom.GetSpawnpoint(spawnPoint, true);
            playerObj.transform.position = spawn.position;
            playerObj.transform.rotation = spawn.rotation;
            Debug.Log($"[{GetType().Name}] Spawning local player at point {spawnPoint}");
        }

        playerObj.name = "LocalPlayer";
        localPlayer = playerObj.GetComponent<LocalPlayer>();

        GameObject cameraOBJ = (GameObject)Instantiate(Resources.Load("Prefabs/PlayerCam"));
        cameraOBJ.transform.position = playerObj.transform.position;
        // The camera starts on the player and is turned about the vertical axis by the room's
        // default yaw, added to the prefab's own angles.
        cameraOBJ.transform.eulerAngles += (Vector3.up * ActiveRoom.DefaultCameraAngles.y);

        playerCamera = cameraOBJ.GetComponent<ExplorableRoomCamera>();
        playerCamera.playerTarget = localPlayer;
    }

    /// <summary>
    /// Destroys the avatar and its label, then drops the entry. The local user and names not in
    /// remotePlayers are ignored.
    /// </summary>
    private void RemoveRemotePlayer(SFSUser user)
    {
        Debug.Log($"Remove remote player {user.Name}(exrlogic.isinitialised={Initialised.ToString()})");

        if (user == Singleton<GameCore>.Instance.LocalUser)
        {
            return;
        }

        if (remotePlayers.ContainsKey(user.Name))
        {
            RemotePlayer rPlayer = remotePlayers[user.Name];

            if (rPlayer.playerLabel != null)
            {
                Destroy(rPlayer.playerLabel.gameObject);
            }

            Destroy(rPlayer.gameObject);
            remotePlayers.Remove(user.Name);
        }
    }

    /// <summary>
    /// Ignored before Initialised. An existing avatar for the same name is destroyed first, so a
    /// user who is spawned twice ends up with a single avatar.
    /// </summary>
    private void SpawnRemotePlayer(SFSUser user, Vector3 pos, Quaternion rot)
    {
        Debug.Log($"Spawn remote player {user.Name}(exrlogic.isinitialised={Initialised.ToString()})");

        if (Initialised == false)
        {
            return;
        }

        if (remotePlayers.ContainsKey(user.Name) && remotePlayers[user.Name] != null)
        {
            RemoveRemotePlayer(user);
        }

        Debug.Log($"Instantiate remote player {user.Name}");
        GameObject playerObj = (GameObject)Instantiate(Resources.Load("Prefabs/RemotePlayer"));
        playerObj.transform.position = pos;
        playerObj.transform.rotation = rot;

        TextMesh textMesh = playerObj.GetComponentInChildren<TextMesh>();
        if (textMesh)
        {
            textMesh.text = user.Name;
        }

        RemotePlayer newRPlayer = playerObj.GetComponent<RemotePlayer>();
        newRPlayer.user = user;
        remotePlayers[user.Name] = newRPlayer;
    }

    public void StopPlayer()
    {
        localPlayer.StopAvatar();
    }

    public void ForcePlayerUnlock()
    {
        if (localPlayer == null)
        {
            return;
        }

        localPlayer.ForceUnlock();
    }

    public void SetPlayerLock(bool locked)
    {
        if (localPlayer == null)
        {
            return;
        }

        if (locked)
        {
            localPlayer.Lock();
        }
        else
        {
            localPlayer.Unlock();
        }
    }

    public delegate void OnBattle();

    public OnBattle onBattle;

    /// <summary>
    /// Starts a new battle against a mob that is loaded and not already fighting. It walks the
    /// local player to face the mob, then moves to the battle room with return data that brings the
    /// player back to the mob's position.
    /// </summary>
    public void StartBattle(Mob mob, bool instanced = false)
    {
        if (mob.InBattle)
        {
            Debug.Log("Trying to start a battle that is already started");
            return;
        }

        if (!mob.IsLoaded)
        {
            Debug.Log("Trying to start a battle with an un-intialised mob");
            return;
        }

        if (onBattle != null)
        {
            onBattle();
        }

        mob.InBattle = true;


        mob.ExplorableRoomName = room.Name;
        localPlayer.PathFind(mob.transform.position, Quaternion.LookRotation(-mob.transform.forward).eulerAngles, true, null);

        string battleID = string.IsNullOrEmpty(mob.BattleSceneNameOverride) ? ActiveRoom.battleID : mob.BattleSceneNameOverride;
        // Instanced battles add the local user's Id to the mob's battle room name, so each player
        // gets a separate room; JoinBattle always uses the shared name.
        var battleData = new BattleRoomTransitionData(battleID, mob.ToMobData(), true, instanced ? $"{mob.BattleRoomName}{localPlayer.user.Id}" : mob.BattleRoomName);
        var exrData = new ExplorableRoomTransitionData(RoomKey, SpawnPoint, mob.gameObject.transform.position, IsInstance, true, ServerRoomName, RoomConfigKey);
        TransitionManager.GoToBattleRoom(battleData, exrData);

    }

    /// <summary>
    /// Joins a battle already running on the mob. It mirrors StartBattle but leaves InBattle
    /// untouched and passes false where StartBattle passes true.
    /// </summary>
    public void JoinBattle(Mob mob)
    {
        if (!mob.InBattle)
        {
            Debug.Log("Trying to join a battle that isn't already started");
            return;
        }

        if (!mob.IsLoaded)
        {
            Debug.Log("Trying to start a battle with an un-intialised mob");
            return;
        }

        if (onBattle != null)
        {
            onBattle();
        }

        mob.ExplorableRoomName = room.Name;
        localPlayer.PathFind(mob.transform.position, Quaternion.LookRotation(-mob.transform.forward).eulerAngles, true, null);

        string battleID = string.IsNullOrEmpty(mob.BattleSceneNameOverride) ? ActiveRoom.battleID : mob.BattleSceneNameOverride;
        var battleData = new BattleRoomTransitionData(battleID, mob.ToMobData(), false, mob.BattleRoomName);
        var exrData = new ExplorableRoomTransitionData(RoomKey, SpawnPoint, mob.gameObject.transform.position, IsInstance, true, ServerRoomName, RoomConfigKey);
        TransitionManager.GoToBattleRoom(battleData, exrData);

    }

    public Prop FindProp(string propKey)
    {
        if (props.ContainsKey(propKey))
        {
            return props[propKey];
        }
        else
        {
            return null;
        }

    }

    public bool RayCastNavmesh(Ray ray, float distance, Vector3 hintPoint, out RaycastHit hit, bool usePlane = true)
    {
        bool usedPlane;
        return RayCastNavmesh(ray, distance, hintPoint, out hit, out usedPlane, usePlane);
    }

    /// <summary>
    /// Tests the nav-mesh collider first. On a miss, and when usePlane is true, it falls back to
    /// MathUtil.RayCastPlane with hintPoint. usedPlane reports whether that fallback was attempted,
    /// even when it also misses. Without a collider it returns false with a default hit.
    /// </summary>
    public bool RayCastNavmesh(Ray ray, float distance, Vector3 hintPoint, out RaycastHit hit, out bool usedPlane, bool usePlane = true)
    {
        usedPlane = false;

        if (navMeshCollider == null)
        {
            hit = new RaycastHit();
            return false;
        }

        if (navMeshCollider.Raycast(ray, out hit, distance))
        {
            return true;
        }
        else
        {
            if (usePlane == true)
            {
                usedPlane = true;

                if (MathUtil.RayCastPlane(ray, hintPoint, out hit))
                    return true;
            }

            return false;
        }
    }

    #region IRoom Interface

    /// <summary>
    /// Both properties read ActiveRoom directly, so they need InitialiseCoroutine to have set it.
    /// </summary>
    public string RoomKey
    {
        get { return ActiveRoom.roomID; }
    }

    public string DisplayedName
    {
        get { return ActiveRoom.displayedName; }
    }

    #endregion IRoom Interface

    #region Mobs

    /// <summary>
    /// Re-reads the named variable from the room and parses its string as XML. A removed variable
    /// destroys the known mob, a known mob is updated in place, and any other name creates a new
    /// mob under mobRootTrans.
    /// </summary>
    private void UpdateMobFromVar(string varName)
    {
        if (room == null)
        {
            return;
        }

        RoomVariable roomVar = room.GetVariable(varName);
        XMLNode mobXML = roomVar == null ? null : Xml.XMLNodeHandler.convert(roomVar.GetStringValue());

        if (roomVar == null && mobs.ContainsKey(varName))
        {
            Destroy(mobs[varName]);
            mobs.Remove(varName);
        }
        else if (mobs.ContainsKey(varName))
        {
            var mobController = mobs[varName].GetComponent<Mob>();
            mobController.UpdateFromXML(mobXML);
            mobController.ExplorableRoomName = room.Name;
        }
        else
        {
            Mob mobController = Mob.AddUnitialisedToScene();

            mobController.UpdateFromXML(mobXML);
            mobController.ExplorableRoomName = room.Name;
            mobController.gameObject.transform.parent = mobRootTrans;
            mobs[varName] = mobController.gameObject;
        }
    }

    #endregion Mobs

    #region SFS Listeners

    /// <summary>
    /// Only the "rm" command is handled, and it removes the sender's remote player.
    /// </summary>
    public void OnObjectMessage(BaseEvent evt)
    {
        var messageObject = (SFSObject)evt.Params["message"];
        var sender = (SFSUser)evt.Params["sender"];
        if (messageObject.ContainsKey("cmd"))
        {
            string command = messageObject.GetUtfString("cmd");
            if (command == "rm")
            {
                Debug.Log($"Removing player unit {sender.Id}");
                RemoveRemotePlayer(sender);
            }
        }

    }

    public void OnConnectionLost(BaseEvent evt)
    {
        Debug.LogWarning($"[{GetType().Name}] Explorable logic currently doesn't handle server connection loss");
    }

    /// <summary>
    /// Ignores updates for any room other than the one joined at initialisation, and changed
    /// variables whose names do not start with "mob".
    /// </summary>
    public void OnRoomVariableUpdate(BaseEvent evt)
    {
        var changedVars = (ArrayList)evt.Params["changedVars"];
        var changedRoom = (SFSRoom)evt.Params["room"];

        if (room == null || changedRoom.Name != room.Name)
            return;

        foreach (string varName in changedVars)
        {
            if (varName.StartsWith("mob"))
            {
                UpdateMobFromVar(varName);
            }
        }
    }

    /// <summary>
    /// Applies each changed variable to a known remote player. Movement needs x, y and z to change
    /// together, and battling hides or shows the player and label. An unknown user is spawned once
    /// they report spawnPointSet, with the same defaults as during initialisation.
    /// </summary>
    public void OnUserVariableUpdate(BaseEvent evt)
    {
        if (!Initialised)
            return;

        var changedVars = (ArrayList)evt.Params["changedVars"];
        var user = (SFSUser)evt.Params["user"];

        // Dont care about changes to our own variables
        if (user == Singleton<GameCore>.Instance.LocalUser)
        {
            return;
        }

        if (remotePlayers.ContainsKey(user.Name))
        {
            RemotePlayer rPlayer = remotePlayers[user.Name];

            if (changedVars.Contains("avatar"))
            {
                Debug.Log("Changing Avatar");
                rPlayer.ChangeAvatar(user.GetVariable("avatar").GetStringValue());
            }

            if (changedVars.Contains("level"))
            {
                rPlayer.ChangeLevel(user.GetVariable("level").GetIntValue());
            }

            if (changedVars.Contains("x") && changedVars.Contains("y") && changedVars.Contains("z"))
            {
                rPlayer.PathFind(new Vector3((float)user.GetVariable("x").GetDoubleValue(),
                                           (float)user.GetVariable("y").GetDoubleValue(),
                                           (float)user.GetVariable("z").GetDoubleValue()));
            }

            if (changedVars.Contains("name"))
            {
                rPlayer.GetComponentInChildren<TextMesh>().text = user.Name;
            }

            if (changedVars.Contains("battling"))
            {
                if (user.GetVariable("battling").GetBoolValue())
                {
                    if (rPlayer.playerLabel != null)
                        rPlayer.playerLabel.gameObject.SetActive(false);
                    rPlayer.gameObject.SetActive(false);
                }
                else
                {
                    if (rPlayer.playerLabel != null)
                        rPlayer.playerLabel.gameObject.SetActive(true);
                    rPlayer.gameObject.SetActive(true);
                }
            }

            if (changedVars.Contains("chatting"))
            {
                rPlayer.ChangeIsChatting(user.GetVariable("chatting").GetBoolValue());
            }
        }
        else if (user.ContainsVariable("spawnPointSet") && user.GetVariable("spawnPointSet").GetBoolValue())
        {
            Vector3 spawnPos = new Vector3(0, 1, 0);
            if (user.ContainsVariable("x") && user.ContainsVariable("y") && user.ContainsVariable("z"))
            {
                spawnPos.x = (float)user.GetVariable("x").GetDoubleValue();
                spawnPos.y = (float)user.GetVariable("y").GetDoubleValue();
                spawnPos.z = (float)user.GetVariable("z").GetDoubleValue();
            }

            float rot = 0;
            if (user.ContainsVariable("rot"))
            {
                rot = (float)user.GetVariable("rot").GetDoubleValue();
            }

            SpawnRemotePlayer(user, spawnPos, Quaternion.Euler(0, rot, 0));

        }
    }

    /// <summary>
    /// Before Initialised there are no remote players to remove, so these events are dropped.
    /// </summary>
    public void OnUserExitRoom(BaseEvent evt)
    {
        if (!Initialised)
            return;

        Room room = (Room)evt.Params["room"];
        SFSUser user = (SFSUser)evt.Params["user"];

        Debug.Log("User: " + user.Name + " has just left Room: " + room.Name);

        RemoveRemotePlayer(user);
    }

    public void OnUserEnterRoom(BaseEvent evt)
    {
        if (!Initialised)
            return;

        Room room = (Room)evt.Params["room"];
        User user = (User)evt.Params["user"];

        Debug.Log("User: " + user.Name + " has just joined Room: " + room.Name);
    }

    /// <summary>
    /// Parses a chat line whose first three characters are the type and whose content starts at
    /// index 4. The content is turned into chat box text, and for speech and animated emotes, a
    /// speech balloon or emote on the sender's avatar.
    /// </summary>
    public void OnUserChat(BaseEvent evt)
    {
        if (!Initialised)
            return;

        User user = (User)evt.Params["sender"];
        string name = UIPlayerInfoPanel.GetDisplayableCharacterName(user);
        string message = evt.Params["message"] as string;
        var vars = user.GetVariables();
        AvatarConfig config = null;
        // The sender's avatar variable supplies the gender used to pick pronouns in emote text.
        string confString = vars.Find((UserVariable v) => v.Name == "avatar").GetStringValue();

        if (confString != null)
            config = AvatarConfig.ParseConfig(confString);

        Debug.Log("recieved message from " + user.Name);
        Debug.Log("Message: " + message);

        // Message headers:
        //  TLK = PLAYER SPEECH
        //  EMO = EMOTE
        //  ANN = ANNOUNCEMENT
        //  USE = USE OF ITEM
        string messageType = message.Substring(0, Mathf.Min(message.Length, 3));
        string messageContent = message.Substring(4);

        switch (messageType)
        {
            case "EMO":
                // The emote name ends at the first space. The actor starts two characters after
                // the name and ends at the next '/', and the target starts four characters after
                // the name plus the actor's length, with any '/' trimmed from both ends.
                string emoteType = messageContent.Substring(0, messageContent.IndexOf(' '));
                string emoteKey = "/" + emoteType;
                string emoteActor = messageContent.Substring(emoteType.Length + 2);

                emoteActor = emoteActor.Substring(0, emoteActor.IndexOf('/'));

                string emoteTarget = messageContent.Substring(emoteType.Length + 4 + emoteActor.Length);
                emoteTarget = emoteTarget.Trim(new char[] { '/' });

                Debug.Log("ACTION: " + emoteType);
                Debug.Log("ACTOR: " + emoteActor);
                Debug.Log("TARGET: " + emoteTarget);

                string emote = "";
                if (UIChatBox.emotes.ContainsKey(emoteKey))
                {
                    UIChatBox.EmoteCommand em = UIChatBox.emotes[emoteKey];

                    bool female = config.gender.ToString() == "F";

                    if (string.IsNullOrEmpty(emoteTarget))
                    {
                        // With no target, the sender sees a first-person line and everyone else a
                        // third-person one. When the target is the local player, the SP line is
                        // used whoever sent it.
                        emote = user.IsItMe ? em.FS1PNoTarget : em.TPNoTarget;
                    }
                    else
                    {
                        string localPlayerName = UIPlayerInfoPanel.GetDisplayableCharacterName(instance.localPlayer.user);

                        if (emoteTarget == localPlayerName)
                        {
                            emote = em.SP;
                        }
                        else
                        {
                            emote = user.IsItMe ? em.FS1PTarget : em.TPTarget;
                        }
                    }

                    // Format slots: {0} actor, {1} target, {2} her or his, {3} her or him, {4} she
                    // or he.
                    emote = string.Format(emote, emoteActor, emoteTarget, female ? "her" : "his", female ? "her" : "him", female ? "she" : "he");

                    emote = char.ToUpper(emote[0]) + emote.Substring(1);

                    UIChatBox.ProcessStaticChatSpeech(emote, UIChatBox.ChatMessageType.emote);

                    if (em.isAnimated)
                    {
                        if (user.IsItMe)
                        {
                            instance.localPlayer.Emote(emoteType.ToUpper(), em.animationPath);
                        }
                        else
                        {
                            remotePlayers[user.Name].Emote(emoteType.ToUpper(), em.animationPath);
                        }
                    }
                }
                break;

            case "TLK": //Player Speach
                UIChatBox.ChatMessageType msgType = UIChatBox.ChatMessageType.statement; ;
                string baloonBreak = "...";
                // The ending picks the tone: '?' gives question, '!' exclamation, and "!!" shout.
                // Each later check overrides an earlier one.
                if (messageContent[messageContent.Length - 1] == '?')
                {
                    msgType = UIChatBox.ChatMessageType.question;
                    baloonBreak = "?";
                }
                if (messageContent[messageContent.Length - 1] == '!')
                {
                    msgType = UIChatBox.ChatMessageType.exclamation;
                    baloonBreak = "!";
                }
                if (messageContent[messageContent.Length - 1] == '!' && messageContent.Length > 1 && messageContent[messageContent.Length - 2] == '!')
                {
                    msgType = UIChatBox.ChatMessageType.shout;
                    baloonBreak = "!!!";
                }
                int caps = 0;
                int noncaps = 0;

                for (int i = 0, c = messageContent.Length; i < c; ++i)
                {
                    if (char.IsUpper(messageContent[i]))
                        ++caps;
                    else if (char.IsLower(messageContent[i]))
                        ++noncaps;
                }

                // Mostly upper-case text is also a shout: letters must be at least 80 percent
                // capitals, which is PlayerInitialisedProgress's value. For example, "HELLO THERe"
                // has 9 of 10 letters upper case and counts; "HELLO there" has 5 of 10 and does
                // not.
                if (caps > 0 && ((float)caps / (caps + noncaps)) >= PlayerInitialisedProgress)
                {
                    msgType = UIChatBox.ChatMessageType.shout;
                    baloonBreak = "!!!";
                }

                string staticSpeech = "";
                switch (msgType)
                {
                    case UIChatBox.ChatMessageType.statement:
                        staticSpeech = string.Format(user.IsItMe ? "You say \"{1}\"" : "{0} says \"{1}\"", name, messageContent);
                        break;

                    case UIChatBox.ChatMessageType.question:
                        staticSpeech = string.Format(user.IsItMe ? "You ask \"{1}\"" : "{0} asks \"{1}\"", name, messageContent);
                        break;

                    case UIChatBox.ChatMessageType.exclamation:
                        staticSpeech = string.Format(user.IsItMe ? "You exclaim \"{1}\"" : "{0} exclaims \"{1}\"", name, messageContent);
                        break;

                    case UIChatBox.ChatMessageType.shout:
                        staticSpeech = string.Format(user.IsItMe ? "You shout \"{1}\"" : "{0} shouts \"{1}\"", name, messageContent);
                        break;
                }

                if (Singleton<GameCore>.Instance.ChatEnabled)
                {
                    if (user.IsItMe)
                    {
                        instance.localPlayer.Speak(baloonBreak, DialogOptions.Originator.player);
                        UIChatBox.ProcessStaticChatSpeech(staticSpeech, msgType);
                    }
                    else
                    {
                        // A remote sender is muted when the local user's "mute" variable string
                        // contains their name; muted messages show neither a balloon nor a chat
                        // line.
                        bool isMuted = localPlayer.user.ContainsVariable("mute") && localPlayer.user.GetVariable("mute").GetStringValue().Contains(user.Name);
                        if (!isMuted)
                        {
                            remotePlayers[user.Name].Speak(baloonBreak, DialogOptions.Originator.remote);
                            UIChatBox.ProcessStaticChatSpeech(staticSpeech, msgType);
                        }
                    }
                }
                break;

            case "ANN":
                UIChatBox.ProcessStaticChatSpeech(messageContent, UIChatBox.ChatMessageType.announcement);
                break;

            case "MIS":
                UIChatBox.ProcessStaticChatSpeech(messageContent, UIChatBox.ChatMessageType.combat_miss);
                break;

            case "HIT":
                UIChatBox.ProcessStaticChatSpeech(messageContent, UIChatBox.ChatMessageType.combat_hit);
                break;

            case "ITM":
                UIChatBox.ProcessStaticChatSpeech(messageContent, UIChatBox.ChatMessageType.use_item);
                break;

            case "PRS":
                // PRS lines are shown only to the user who sent them.
                if (user.IsItMe)
                {
                    UIChatBox.ProcessStaticChatSpeech(messageContent, UIChatBox.ChatMessageType.use_item);
                }
                break;
        }
    }

    #endregion SFS Listeners
}
