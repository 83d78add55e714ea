/*
 * Drives an enemy mob in an explorable room. It is built from an XML mob node, shows either a
 * walking avatar or a battle indicator, and starts or joins a battle when the object named
 * LocalPlayer stays inside its trigger. For networked mobs, UpdateFromXML is the main entry point:
 * its first call, made while IsLoaded is false, creates the chase-range child, the patrol or guard
 * points and a path to a nearby spawn point, then marks the mob loaded. A MobChaseRange child
 * calls SetChaseTarget, which moves CurrentState between Normal and Alert and notifies listeners
 * through stateUpdateCallback. ToXML writes back most of the attributes that
 * InitialiseWithDefinition reads, so the two must change together.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;

/// <summary>
/// LocalMob logic and grid settings
/// </summary>
public class Mob : AIPlayer {

    /// <summary>
    /// Used as the element name of the node that ToXML produces.
    /// </summary>
    public const string MobNodeName = "mob"; // xml reference
    public bool instanced;

    // state transitioning
    public enum State {
        Normal,
        Alert
    }
    /// <summary>
    /// Listeners receive the new state once per actual change. For example, MobStateEffects uses it
    /// to switch particles and sound.
    /// </summary>
    public delegate void OnStateUpdate(State s);
    private State currentState;
    public State CurrentState {
        get { return currentState; }
        set {
            // Setting the same state again does nothing, so repeated Alert assignments while
            // chasing do not re-trigger effects.
            if (currentState != value) {
                currentState = value;
                if (stateUpdateCallback != null) {
                    stateUpdateCallback(currentState);
                }
            }
        }
    }
    /// <summary>
    /// A multicast delegate that subscribers add to and remove from. It is null when nobody
    /// listens, which is why the setter checks it first.
    /// </summary>
    public OnStateUpdate stateUpdateCallback;


    // debugging
    public bool drawGizmos;

    // public variables for inspector editting
    public string Key; // key using in xml (needs to be unique)
    public string Name; // name of the npc

    // for battle avatar
    public string AvatarConfig = "Prefab:Prefabs/NPC/ENM_Bombardier"; // in future this may be a full xml spec
    /// <summary>
    /// Read from the node's typeKey attribute and passed into the battle MobData.
    /// </summary>
    public string MobTypeKey;
    public List<string> PossibleMobTypeKeys;
    /// <summary>
    /// Applied to the mob's collider only when that collider is a SphereCollider.
    /// </summary>
    public float colliderRadius = 0.8f;
    public string BattleSceneNameOverride;
    /// <summary>
    /// Becomes the radius of the ChaseRange trigger sphere. A value of zero or less means no chase
    /// child is created, so the mob never chases.
    /// </summary>
    public float chaseRadius = 6.0f;
    /// <summary>
    /// MobChaseRange drops the target beyond the larger of chaseRadius and giveUpRadius, so a
    /// giveUpRadius below chaseRadius has no effect.
    /// </summary>
    public float giveUpRadius = 8.0f;
    /// <summary>
    /// In Alert, SpeedModifier returns speed times this value. For example, a speed of 0.5 with a
    /// multiplier of 2 gives 1.0.
    /// </summary>
    public float chaseSpeedMultiplier = 2.0f;

    [NonSerialized]
    public string ExplorableRoomName;
    /// <summary>
    /// With ExplorableRoomName "forest" and Key "m1" this yields "battle:forest:m1". Before the
    /// room name is set it logs an error and returns null.
    /// </summary>
    public string BattleRoomName { get { if (!string.IsNullOrEmpty(ExplorableRoomName)) { return "battle:" + ExplorableRoomName + ":" + Key; } else { UnityEngine.Debug.LogError("Reading battle room name before Explorable room name set [" + Key + "]"); return null; } } }

    [NonSerialized]
    public BattleIndicator battleIndicator;

    [HideInInspector]
    public XMLNode TransNode; // used as default guard point

    /// <summary>
    /// Comes from the "enterable" attribute (default true). It gates JoinBattle, the not-enterable
    /// marker and the help signal.
    /// </summary>
    private bool isEnterable = true;
    private bool _isLoaded;
    /// <summary>
    /// Set by Start for local mobs, by SpawnLocal, and at the end of UpdateFromXML. While false,
    /// the trigger never starts a battle, and the next UpdateFromXML call still runs the one-time
    /// setup.
    /// </summary>
    public bool IsLoaded { get { return _isLoaded; } set { _isLoaded = value; } } //used to prevent double instancing objects created by on trigger
    public bool isLocal;
    
    /// <summary>
    /// Carried through the spawnMin and spawnMax XML attributes.
    /// </summary>
    public int respawnTimeMin = 5;
    public int respawnTimeMax = 10;

    public const string MobPrefabResourcesPath = "Prefabs/MobPrefab";
    
    // are using prop attach handle (battling)
    public bool IsAttachedToProp { get { return !string.IsNullOrEmpty(_propPath); } }

    [SerializeField]
    private GameObject isNotEnterableParent;
    [SerializeField]
    private GameObject helpSignalParent;

    /// <summary>
    /// Set from the "help" attribute in UpdateFromXML and consumed once by UpdateVisual, which
    /// clears it after starting the signal.
    /// </summary>
    private bool needToShowHelpSignal;
    /// <summary>
    /// The Time.time after which ShowHelpSignalCoroutine hides the signal.
    /// </summary>
    private float timeToHideHelpSignal;
    /// <summary>
    /// A latch that allows one battle attempt per visit to the trigger. OnTriggerExit clears it,
    /// but only outside a transition.
    /// </summary>
    private bool hasPlayerTriedToEnter;

    /// <summary>
    /// Records whether this mob turned the busy message on, so that OnDisable and OnDestroy can
    /// turn it off again.
    /// </summary>
    private bool isShowingBusy;

    /// <summary>
    /// Local mobs are spawned at start rather than through XML, so they count as loaded at once and
    /// can start battles immediately.
    /// </summary>
    protected override void Start() {
        base.Start();
        if (isLocal) { // don't need to tell local mob roots to spawn the local versions (as we spawn them on start instead of when they are instigated - for now)
            _isLoaded = true;
        }
        UpdateVisual();
    }

    protected override void OnEnable() {
        // An avatar without a character animator is thrown away and rebuilt before base enabling
        // runs.
        if (avatar != null && avatar.characterAnim == null) {
            DestroyImmediate(avatar.gameObject);
            UpdateVisual();
        }
        base.OnEnable();
    }

    /// <summary>
    /// Turns the busy message off if this mob is the one showing it, so it does not stay on screen
    /// once the mob is gone.
    /// </summary>
    protected override void OnDisable() {
        base.OnDisable();
        if (isShowingBusy) {
            isShowingBusy = false;
            Requests.RequestManager.Instance.ShowBusyMessage(false);
        }
    }

    protected override void Update() {
        // In battle the mob stands still, so base movement is skipped entirely.
        if (!inBattle) { // don't follow paths in battle
            base.Update();
        } else {
            // relock to transform position (we are getting a bit of mob drift)
            if ((lockToPosition.localPosition - transform.localPosition).sqrMagnitude < 0.1f) {
                transform.localPosition = lockToPosition.localPosition;
            }
        }
    }

    /// <summary>
    /// Alert applies chaseSpeedMultiplier. Every other state moves at plain speed.
    /// </summary>
    protected override float SpeedModifier() {
        if(currentState == State.Alert) {
            return speed * chaseSpeedMultiplier;
        }
        return speed;
    }


    #region Battle State

    private bool inBattle;
    private bool _inFakeBattle;
    private bool _repel;

    #endregion

    /// <summary>
    /// Handle collision with local player
    /// </summary>
    void OnTriggerStay(Collider other) {
        // Only the object named exactly LocalPlayer reacts. Remote players pass through.
        if (other.gameObject.name != "LocalPlayer") { return; }
        // The busy message tracks the transaction state on every physics step while the player
        // stays inside.
        bool inTransaction = Requests.RequestManager.Instance.UserTransactionStack.HasTransactionInProgress;
        if (inTransaction) {
            isShowingBusy = true;
            Requests.RequestManager.Instance.ShowBusyMessage(true);
        } else {
            isShowingBusy = false;
            Requests.RequestManager.Instance.ShowBusyMessage(false);
        }
        // A battle needs a loaded mob, no pending user transaction, no repel, no running
        // transition, an unlocked local player and an unused latch.
        if (IsLoaded && !inTransaction && !Repel) {
            if (!Transition.TransitionManager.IsTransitioning) { // dont do anything if we are already transitioning
                if (!ExplorableRoomLogic.instance.localPlayer.IsLocked && !hasPlayerTriedToEnter) { // only initiate battle if local player is not locked
                    // The latch is set before starting, so the following OnTriggerStay calls do
                    // not start the battle again.
                    hasPlayerTriedToEnter = true;
                    // A mob already in a public battle is joined, which JoinBattle still refuses
                    // when not enterable. Otherwise a new encounter starts, using the instanced
                    // flag.
                    if (inBattle) {
                        // go straight to battle room
                        JoinBattle();
                    } else {
                        // regular encounter
                        ExplorableRoomLogic.instance.StartBattle(this, instanced);
                        AudioService.Instance.UI.PlayUIAudio("InitiateBattle", 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leaving the trigger always clears the busy message.
    /// </summary>
    void OnTriggerExit(Collider other) {
        if(other.gameObject.name != "LocalPlayer") { return; }
        isShowingBusy = false;
        Requests.RequestManager.Instance.ShowBusyMessage(false);

        // During a transition the latch stays set, so the player cannot trigger the mob again
        // mid-transition.
        if (!Transition.TransitionManager.IsTransitioning) {
            hasPlayerTriedToEnter = false;
        }
    }

    /// <summary>
    /// The same busy-message cleanup as OnDisable, for mobs destroyed while the player is inside.
    /// </summary>
    void OnDestroy() {
        if (isShowingBusy) {
            isShowingBusy = false;
            Requests.RequestManager.Instance.ShowBusyMessage(false);
        }
    }

    /// <summary>
    /// Join this mobs battle
    /// </summary>
    public void JoinBattle() {
        // isEnterable comes from the XML "enterable" flag. A refused join is only logged.
        if (isEnterable) {
            ExplorableRoomLogic.instance.JoinBattle(this);
            AudioService.Instance.UI.PlayUIAudio("InitiateBattle", 0);
            UnityEngine.Debug.Log("[MOB] Entering \"" + Key + "\", battle room \"" + BattleRoomName + "\"");
        } else {
            UnityEngine.Debug.Log("[MOB] Can't join \"" + Key + "\", not currently enterable");
        }
    }

    /// <summary>
    /// Is this mob in a public battle? If so then show that in the mob
    /// </summary>
    public bool InBattle {
        get {
            return inBattle;
        }
        set {
            // The visual is rebuilt only on a real change, so repeated assignments do not destroy
            // and recreate objects.
            if(inBattle != value) {
                inBattle = value;
                UpdateVisual();
            }
        }
    }

    /// <summary>
    /// If time paused during a {this} battle (input jitters etc)
    /// </summary>
    public bool InFakeBattle { 
        get {
            return _inFakeBattle;
        }
        set {
            // Like InBattle, a fake battle also swaps the avatar for the battle indicator.
            if(_inFakeBattle != value) {
                _inFakeBattle = value;
                UpdateVisual();
            }
        }
    }


    #region repel
    
    /// <summary>
    /// True when either the per-mob flag or the global flag is set. Setting it changes only the
    /// per-mob flag.
    /// </summary>
    public bool Repel {
        get { return IsGlobalRepelApplied || _repel; }
        set { _repel = value; }
    }
    /// <summary>
    /// These statics are shared by every mob. The flag is read from PlayerPrefs once, on first
    /// access.
    /// </summary>
    private static bool hasGlobalRepelInitd;
    private static bool isGlobalRepelApplied;
    public static bool IsGlobalRepelApplied {
        get { CheckGlobalRepel(); return isGlobalRepelApplied; }
        set {
            // Loading is marked done before the assignment, so a later getter never reloads and
            // overwrites the value just set.
            CheckGlobalRepel();
            isGlobalRepelApplied = value;
            if (value) {
                // Applying repel stores 1; removing it deletes the key, which CheckGlobalRepel
                // reads back as 0. Save flushes the change immediately.
                PlayerPrefs.SetInt("Mob.GlobalRepel", 1);
            } else {
                PlayerPrefs.DeleteKey("Mob.GlobalRepel");
            }
            PlayerPrefs.Save();
        }
    }
    private static void CheckGlobalRepel() {
        if (hasGlobalRepelInitd) { return; }
        hasGlobalRepelInitd = true;
        // A missing key defaults to 0, so repel is off until it is explicitly applied.
        isGlobalRepelApplied = PlayerPrefs.GetInt("Mob.GlobalRepel", 0) == 1;
    }
    #endregion

    /// <summary>
    /// Creates the battle indicator only when none exists. After UpdateVisual destroys it, Unity's
    /// null check lets a later call create a new one.
    /// </summary>
    private void StartBattleMode() {
        if(battleIndicator == null) {
            GameObject battleIndicatorGO = Instantiate(Resources.Load("Prefabs/BattleIndicator")) as GameObject;
            battleIndicator = battleIndicatorGO.GetComponent<BattleIndicator>();
            // lockToPosition is assigned here, so Update's battle branch depends on
            // StartBattleMode having run first.
            lockToPosition = transform;

            // link to mob
            battleIndicatorGO.transform.parent = transform;
            battleIndicatorGO.transform.localPosition = Vector3.zero;

            // The looping battle-cloud sound is skipped while a transition runs, but the indicator
            // is still created.
            if(!Transition.TransitionManager.IsTransitioning) { // no audio during transitions
                AudioService.Instance.SFX.RequestAndPlaySound("SND_General_BattleCloud", battleIndicator.transform, 1.0f, 0f, 0f, true);
            }
        }
    }

    UnityEngine.Transform lockToPosition;

    /// <summary>
    /// In battle or fake battle the avatar is replaced by the indicator. Otherwise a missing avatar
    /// is rebuilt and the indicator removed. A pending help signal is then shown for 5 seconds if
    /// the mob is enterable.
    /// </summary>
    public void UpdateVisual() {
        
        // Attach any battle indicators
        if(inBattle || _inFakeBattle) {
            // dispose of avatar
            if (avatar) { // memory cleanup
                Destroy(avatar.gameObject);
            }
            // create a battle indicator
            StartBattleMode();
            
            if (isNotEnterableParent) {
                // The not-enterable marker is only meaningful during a battle. Outside one it is
                // always hidden.
                isNotEnterableParent.gameObject.SetActive(!isEnterable);
            }
        } else {
            // load battle avatar
            if(avatar == null) {
                DisplayAvatar();
            }
            
            if(isNotEnterableParent) {
                isNotEnterableParent.gameObject.SetActive(false);
            }

            if(battleIndicator != null) {
                Destroy(battleIndicator.gameObject);
            }
        }

        if (needToShowHelpSignal && isEnterable) {
            UnityEngine.Debug.Log("[MOB] A player in \"" + Key + "\" is signalling for help");
            // For example, at Time.time 20 the signal stays visible until 25.
            timeToHideHelpSignal = Time.time + 5f;
            StartCoroutine(ShowHelpSignalCoroutine());
            needToShowHelpSignal = false;
        }
    }

    private void HideHelpSignal() {
        if(helpSignalParent) {
            helpSignalParent.SetActive(false);
        }
    }
    /// <summary>
    /// Polls once per frame. If another UpdateVisual pushes timeToHideHelpSignal later, the signal
    /// stays on until the new time.
    /// </summary>
    private IEnumerator ShowHelpSignalCoroutine() {
        if(helpSignalParent) {
            helpSignalParent.SetActive(true);
        }
        while (timeToHideHelpSignal >= Time.time) {
            yield return null;
        }
        HideHelpSignal();
    }

    private void DisplayAvatar() {
        // The avatar is a fresh child at the mob's origin, loaded from AvatarConfig, and the help
        // signal is hidden while it is shown.
        GameObject avatarManager = new GameObject("Avatar");
        avatar = avatarManager.AddComponent<VisualAvatar>();
        avatar.ChangeNpc(AvatarConfig);
        avatarManager.transform.parent = gameObject.transform;
        avatarManager.transform.localPosition = Vector3.zero;
        avatarManager.transform.localRotation = Quaternion.identity;

        HideHelpSignal();
    }

    /// <summary>
    /// The local-spawn path only sets up chasing. No XML is read here.
    /// </summary>
    public void SpawnLocal() {
        // player is local, can load data from the MonoBehaviour
        InitialiseFromMobComponent();
        _isLoaded = true;
    }

    /// <summary>
    /// Generate data for use in explorable battle to spawn a battle prefab avatar
    /// </summary>
    public Battle.MobData ToMobData() {
        // The prop path and win/lose states stay null unless AttachToProp has been called.
        return new Battle.MobData(Name, Key, MobTypeKey, ExplorableRoomName, _propPath, _stateOnWin, _stateOnLose);
    }

    private string _propPath, _stateOnWin, _stateOnLose;
    /// <summary>
    /// Associate the the mob to a prop
    /// </summary>
    public void AttachToProp(string propPath, string stateOnWin, string stateOnLose) {
        // A non-empty propPath makes IsAttachedToProp true.
        _propPath = propPath;
        _stateOnWin = stateOnWin;
        _stateOnLose = stateOnLose;
    }

    
    #region chase region

    /// <summary>
    /// The latest target passed to SetChaseTarget. AlertAnimationCoroutine reads it after its wait,
    /// so a target change during the animation is honoured.
    /// </summary>
    private BasePlayer newTarget;
    /// <summary>
    /// The time the last alert animation started, used to throttle alert animations.
    /// </summary>
    private float lastAlertTime;

    /// <summary>
    /// Can this mob chase a player at the moment?
    /// </summary>
    public bool CanChase() {
        // Chasing requires a visible avatar, an active object, no repel, no battle of either kind
        // and an unlocked local player.
        return avatar != null && gameObject.activeSelf && !Repel && !InFakeBattle && !InBattle && !ExplorableRoomLogic.instance.localPlayer.IsLocked;
    }

    public void SetChaseTarget(BasePlayer target) {
        // Repeating the same non-null target is ignored. Null always passes, so the mob always
        // returns to Normal.
        if(target != null && newTarget == target) {
            return; // already updated for this target
        }

        newTarget = target;
        if(target != null) {
            // An alert at t=10 followed by a new target at t=13 skips the animation and chases at
            // once. At t=16 the animation plays again.
            if(Time.time - lastAlertTime > 5.0f) { // throttling for quality of life
                StartCoroutine(AlertAnimationCoroutine());
            } else {
                CurrentState = State.Alert;
                FollowTarget = target;
            }
        } else {
            CurrentState = State.Normal;
            FollowTarget = null;
        }
    }

    /// <summary>
    /// Stops the mob and abandons its patrol index, waits for the alert animation, then decides its
    /// state from newTarget. Whatever target is current at the end wins.
    /// </summary>
    private IEnumerator AlertAnimationCoroutine() {
        lastAlertTime = Time.time;
        StopAvatar();
        currentPatrolTarget = -1; // angry mobs don't follow the pre-determined patrol path

        // play alert animation
        if(doingBreakAnimation) {
            // wait for animation to finish
            while (doingBreakAnimation) {
                // An ongoing break animation is waited out, and the alert animation is not played
                // in that case.
                yield return 0;
            }
        }
        else if(avatar.characterAnim != null) {
            avatar.PlayAnimation("Alert", false);
            yield return 0;
            // One frame is yielded first so the animator has begun moving toward the Alert state
            // before its next-state info is read.
            AnimatorStateInfo info = avatar.characterAnim.animator.GetNextAnimatorStateInfo(0);
            // Waits at least 0.5 s. A clip 1.0 s long gives a 1.25 s wait, and a reported length
            // of 0 gives 0.5 s.
            yield return new WaitForSeconds(Mathf.Max(0.5f, info.length + 0.25f));
        }

        // if there is still no target after those animations, mob returns to route
        if(FollowTarget == null && newTarget == null) {
            // If no target arrived during the wait, the mob resumes patrolling from its nearest
            // point before returning to Normal.
            ContinuePatrolFromNearestPoint();
        }

        if (newTarget != null) {
            CurrentState = State.Alert;
        } else {
            CurrentState = State.Normal;
        }
        FollowTarget = newTarget;
    }

    #endregion



    #region Initialisation

    private void InitialiseFromMobComponent() {
        InitialiseChase();
    }

    /// <summary>
    /// Create the chase range child that detects nearby players
    /// </summary>
    private void InitialiseChase() {
        // Every call adds a new ChaseRange child. UpdateFromXML calls it only before the mob is
        // loaded.
        if (chaseRadius > 0f) {
            GameObject chaseRangeGO = new GameObject("ChaseRange");
            MobChaseRange chaseRange = chaseRangeGO.AddComponent<MobChaseRange>();
            if (chaseRange) {
                chaseRange.Initialise(this);
            }
        }
    }

    /// <summary>
    /// Returns the Mob component of a freshly instantiated prefab. It is not configured;
    /// InitialiseWithXml or UpdateFromXML must follow.
    /// </summary>
    public static Mob AddUnitialisedToScene() {
        GameObject go = (GameObject)Instantiate(Resources.Load(MobPrefabResourcesPath));
        return go.GetComponent<Mob>();
    }
    /// <summary>
    /// The parent is set first and the definition is then applied as a first initialisation, so the
    /// transform comes from the node's trans. The GameObject is then renamed to the Key.
    /// </summary>
    public static Mob InitialiseWithXml(Transform newParent, GameObject mobGO, XMLNode mobNode) {
        Mob mob = mobGO.GetComponent<Mob>();
        mob.transform.parent = newParent;
        mob.InitialiseWithDefinition(mobNode, true);
        mob.name = mob.Key;
        return mob;
    }
    /// <summary>
    /// With no patrol child the existing patrolPoints are left as they were. The points are
    /// parented directly under mobGO.
    /// </summary>
    public void GenerateDefinitionPatrolPoints(GameObject mobGO, XMLNode mobMode) {
        // create gameobjects for each point in the mob XML data
        XMLNode PatrolNode = mobMode.GetFirstNodeOfType("patrol");
        if (PatrolNode == null) {
            return;
        }
        List<XMLNode> patrolPointNodes = PatrolNode.GetNodesOfType("trans");
        patrolPoints = new Transform[patrolPointNodes.Count];
        for (int i = 0; i < patrolPointNodes.Count; i++) {
            XMLNode point = patrolPointNodes[i];
            GameObject pointGO = new GameObject();
            // For three points this gives StartPoint, Point1 and EndPoint. A single point is named
            // StartPoint.
            pointGO.name = i == 0 ? "StartPoint" : i == patrolPointNodes.Count-1 ? "EndPoint" : "Point" + i;
            GameObjectUtil.XMLToTrans(point, pointGO.transform);
            pointGO.transform.parent = mobGO.transform;
            patrolPoints[i] = pointGO.transform;
        }
    }
    /// <summary>
    /// Initialise the mob from a mob node in an explorable
    /// The mob must come from a mob definition file in the explorable
    /// </summary>
    /// <param name="node"> {key,name,speed,spawnMin,spawnMax,inBattle,typeKey,colliderRadius,chaseRadius,giveUpRadius,chaseSpeed,avatar,posType,trans} </param>
    /// <param name="isFirstInitialisation"> whether the transform should be placed from the node</param>

    private void InitialiseWithDefinition(XMLNode node, bool isFirstInitialisation) {
        // A null node leaves every field unchanged.
        if (node == null) {
            return;
        }

        // Key and Name have no fallback. Numeric attributes fall back to the current field values,
        // so a partial node keeps the existing settings.
        Key = node.GetString("key");
        Name = node.GetString("name");
        // get attributes
        speed = (float)node.GetDouble("speed", speed);
        respawnTimeMin = node.GetInteger("spawnMin", respawnTimeMin);
        respawnTimeMax = node.GetInteger("spawnMax", respawnTimeMax);
        // Unlike the other attributes, inBattle defaults to false rather than to its current
        // value. It is written to the field directly, so UpdateVisual is not triggered here.
        inBattle = node.GetBoolean("inBattle", false);
        // nodes
        MobTypeKey = node.GetString("typeKey");
        colliderRadius = (float)node.GetDouble("colliderRadius", colliderRadius);
        if(GetComponent<Collider>() && GetComponent<Collider>() is SphereCollider) {
            (GetComponent<Collider>() as SphereCollider).radius = colliderRadius;
        }
        chaseRadius = (float)node.GetDouble("chaseRadius", chaseRadius);
        giveUpRadius = (float)node.GetDouble("giveUpRadius", giveUpRadius);
        chaseSpeedMultiplier = (float)node.GetDouble("chaseSpeed", chaseSpeedMultiplier);
        // AvatarConfig is always replaced by the node's avatar text, even when that element is
        // absent.
        AvatarConfig = node.GetTextNode("avatar");

        // The list is rebuilt on each call, so posType entries replace the previous ones rather
        // than adding to them.
        PossibleMobTypeKeys = new List<string>();
        foreach(XMLNode possibleTypeNode in node.GetNodesOfType("posType")) {
            string possibleMobTypeKey = possibleTypeNode.GetString("key");
            PossibleMobTypeKeys.Add(possibleMobTypeKey);
        }

        // The transform is read from trans only on the first initialisation. TransNode also
        // becomes the guard point source in UpdateFromXML.
        if (isFirstInitialisation) {
            // we cannot update the transform place once parented with the new XML data
            TransNode = node.GetFirstNodeOfType("trans");
            if (gameObject != null && TransNode != null) {
                GameObjectUtil.XMLToTrans(TransNode, gameObject.transform);
            }
        }
    }

    /// <summary>
    /// The transform is taken from the node only while the mob is not yet loaded. The help and
    /// enterable flags are refreshed on every call.
    /// </summary>
    public void UpdateFromXML(XMLNode node) {
        InitialiseWithDefinition(node, !_isLoaded);
        needToShowHelpSignal = node.GetBoolean("help", false);
        isEnterable = node.GetBoolean("enterable", true);

        // This one-time setup runs on the first call only, because _isLoaded is set at the end.
        if (!_isLoaded) {
            InitialiseChase();
            XMLNode patrolNode = node.GetFirstNodeOfType("patrol");
            if (patrolNode != null) {
                // fetch patrol path parameters
                Vector3 pathStartPos = gameObject.transform.position;

                // see if there is a valid potential position nearby
                if (ExplorableRoomLogic.instance.ActiveRoom != null) {
                    // A spawn point near the current position is used. The mob jumps there and
                    // turns off pathfinding on start.
                    Transform spawnPoint = ExplorableRoomLogic.instance.ActiveRoom.GetMobSpawnPoint(pathStartPos);
                    if (spawnPoint != null) {
                        // the area is fine,ok, we are done
                        pathfindOnStart = false;
                        transform.position = spawnPoint.position;
                        transform.rotation = spawnPoint.rotation;

                        // The path runs from the old position to the spawn point. Its callback
                        // aims targetPosition 0.5 units short of the end along the final segment.
                        // With last points (0,0,0) and (2,0,0) the target is (1.5,0,0), and
                        // currentPatrolTarget becomes -2.
                        ABPath path = ABPath.Construct(pathStartPos, transform.position, result => {
                            ABPath abPath = result as ABPath;
                            if (abPath != null && !abPath.error) {
                                List<Vector3> vectorPath = abPath.vectorPath;
                                if (vectorPath.Count > 1) {
                                    // move to just before the *end* of the calculated path
                                    targetPosition = vectorPath[vectorPath.Count - 1] - (vectorPath[vectorPath.Count - 1] - vectorPath[vectorPath.Count - 2]).normalized * 0.5f;
                                    currentPatrolTarget = -2;
                                }
                            }
                        });
                        // The callback may run frames later, after the patrol points below already
                        // exist.
                        AstarPath.StartPath(path, false); // notice - this does not wait for the result to be calculated
                    }
                }

                // The patrol container is a sibling of the mob named Key plus "Path", placed at
                // the mob's position, and the points are created under it.
                patrolPoints = new Transform[patrolNode.GetNodesOfType("trans").Count];
                GameObject patrolParent = new GameObject();
                patrolParent.name = Key + "Path";
                patrolParent.transform.parent = gameObject.transform.parent;
                patrolParent.transform.position = gameObject.transform.position;
            
                int count = 0;
                foreach(XMLNode point in patrolNode.GetNodesOfType("trans")) {
                    GameObject patrolPointStart = new GameObject();
                    GameObjectUtil.XMLToTrans(point, patrolPointStart.transform);
                    patrolPointStart.transform.parent = patrolParent.transform;
                    patrolPoints[count] = patrolPointStart.transform;
                    count++;
                }
            }
            else {
                // mob should guard a place

                // create go for the guard point
                if (TransNode != null) {
                    // Without a patrol, the trans node read during initialisation becomes a
                    // standalone guard point named Key plus "Guard".
                    GameObject guardPointGO = new GameObject();
                    GameObjectUtil.XMLToTrans(TransNode, guardPointGO.transform);
                    guardPointGO.name = Key + "Guard";
                    guardPoint = guardPointGO.transform;
                }
            }
        }

        // Marking the mob loaded here means later calls skip the setup above. The visual is then
        // refreshed with the new enterable and help flags.
        _isLoaded = true;
        UpdateVisual();
    }
    #endregion

    #region XML
    /// <summary>
    /// Transform mob information into an XML value for saving explorables
    /// </summary>
    public XMLNode ToXML() {
        // The attributes mirror InitialiseWithDefinition, but help and enterable are not written.
        XMLNode mobNode = new XMLNode();
        mobNode.ElementName = MobNodeName;

        mobNode.SetAttribute("key", Key);
        mobNode.SetAttribute("name", Name);
        mobNode.SetAttribute("speed", speed.ToString());
        mobNode.SetAttribute("spawnMin", respawnTimeMin.ToString());
        mobNode.SetAttribute("spawnMax", respawnTimeMax.ToString());

        // bool.ToString writes "True" or "False".
        mobNode.SetAttribute("inBattle", InBattle.ToString());
        
        mobNode.AddTextNode("avatar", AvatarConfig);
        mobNode.SetAttribute("typeKey", MobTypeKey);

        foreach (string possibleMobTypeKey in PossibleMobTypeKeys) {
            XMLNode possibleMobType = new XMLNode("posType");
            possibleMobType.SetAttribute("key", possibleMobTypeKey);
            mobNode.AddNode(possibleMobType);
        }

        // guard point (only use one parent object)
        if (gameObject != null) {
            if(guardPoint != null) {
                mobNode.AddNode(GameObjectUtil.TransformToXML(guardPoint));
            } else {
                mobNode.AddNode(GameObjectUtil.TransformToXML(gameObject.transform));
            }
        }
        // patrol points
        if(patrolPoints.Length != 0) {
            XMLNode patrolNode = new XMLNode("patrol");
            foreach(Transform point in patrolPoints) {
                XMLNode pointNode = GameObjectUtil.TransformToXML(point);
                patrolNode.AddNode(pointNode);
            }
            mobNode.AddNode(patrolNode);
        }

        mobNode.SetAttribute("colliderRadius", colliderRadius.ToString());
        mobNode.SetAttribute("chaseRadius", chaseRadius.ToString());
        mobNode.SetAttribute("giveUpRadius", giveUpRadius.ToString());
        mobNode.SetAttribute("chaseSpeed", chaseSpeedMultiplier.ToString());

        return mobNode;
    }
    #endregion


    #region Debug

    /// <summary>
    /// Draws the mob as a blue sphere, the first patrol point in red, and the remaining points in
    /// grey, joined by white lines in patrol order.
    /// </summary>
    public void OnDrawGizmos() {
        if (!drawGizmos) { return; }

        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(transform.position, 0.2f);
        if (patrolPoints.Length != 0) {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(patrolPoints[0].position, 0.2f);
            Vector3 lastPosition = patrolPoints[0].position;
            for (int i = 1; i < patrolPoints.Length; i++) {
                Gizmos.color = Color.grey;
                Gizmos.DrawSphere(patrolPoints[i].position, 0.2f);
                Gizmos.color = Color.white;
                Gizmos.DrawLine(patrolPoints[i-1].position, patrolPoints[i].position);
                lastPosition += patrolPoints[i].position;
            }
            lastPosition /= patrolPoints.Length;
        }
    }
    #endregion
}
