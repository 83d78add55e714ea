/*
 * Drives one battle room on the client. Joining builds a BattleLogicContext and starts a coroutine
 * that steps through BaseBattleLogicState objects: each state's update coroutine runs to its end,
 * then the state picks its successor, until a successor is null. SmartFox room-variable updates
 * are routed into whichever state is current, and move choices from the UI pass through that state
 * before reaching OnMoveSelected subscribers. A flee request cuts the running state short and
 * replaces its normal successor with a flee sequence that ends in LeavingBattleState. Chat
 * messages arrive as typed strings and become chat-box lines, speech bubbles and emote animations,
 * while BattleMoveRequestData packs a chosen move into an SFSObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Logging;
using Sfs2X.Entities.Data;
using Sfs2X.Requests.MMO;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

using UnityEngine;
using UnityEngine.UI;
using UIExt.Dictionaries;
using AssetBundles;
using Articy.TheEducationApp;

using TMPro;

namespace Battle
{
#region Non-Unique Move/Request Variables
// Helper class
public class BattleMoveRequestData
{
    /// <summary>
    /// These are fixed at construction; roundId is read only when serialising or formatting.
    /// </summary>
    private readonly int roundId;
    private readonly int targetCombatantId;
    private readonly string moveKey;

    /// <summary>
    /// actionType starts null and is filled afterwards through SetActionType, so a request
    /// serialised before that call sends an empty action type.
    /// </summary>
    private string actionType;
    private string weaponKey;

    #region Properties

    public int TargetCombatantId
    {
        get { return targetCombatantId; }
    }

    public string MoveKey
    {
        get { return moveKey; }
    }

    public string ActionType
    {
        get { return actionType; }
    }

    public string WeaponKey
    {
        get { return weaponKey; }
    }

    #endregion

    /// <summary>
    /// A null move is allowed and gives a null MoveKey; the weapon key is stored as passed, null
    /// included.
    /// </summary>
    public BattleMoveRequestData(int roundId, int targetCombatantId, BaseMoveDefn move, string weaponKey)
    {
        this.roundId = roundId;
        this.targetCombatantId = targetCombatantId;
        moveKey = move == null ? null : move.Key;
        this.weaponKey = weaponKey;
    }

    /// <summary>
    /// Null is stored as an empty string, so once this has been called ActionType never reads as
    /// null.
    /// </summary>
    public void SetActionType(string actionType)
    {
        this.actionType = actionType ?? string.Empty;
    }

    /// <summary>
    /// Builds the payload with the keys roundId, tarId, moveKey, actionType and weaponKey, writing
    /// each null string as empty so every key is present; for example round 3, target 7, no move
    /// and no weapon gives moveKey "" and weaponKey "".
    /// </summary>
    public ISFSObject ToSFSObject()
    {
        ISFSObject moveSettings = new SFSObject();

        moveSettings.PutInt("roundId", roundId);
        moveSettings.PutInt("tarId", targetCombatantId);
        moveSettings.PutUtfString("moveKey", moveKey ?? string.Empty);
        moveSettings.PutUtfString("actionType", actionType ?? string.Empty);
        moveSettings.PutUtfString("weaponKey", weaponKey ?? string.Empty);

        return moveSettings;
    }

    /// <summary>
    /// Compact form for logging: round 3, target 7, move "slash", action "normal" and weapon
    /// "sword" give "3-7:slash-normal:sword", and nulls print as nothing.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}-{1}:{2}-{3}:{4}", roundId, targetCombatantId, moveKey, actionType, weaponKey);
    }

}
#endregion

/// <summary>
/// Scene singleton implementing IRoom; the battle flow lives in the fields under Context &amp;
/// State Logic, and most other members read them or forward to them.
/// </summary>
public class BattleRoomLogic : Singleton<BattleRoomLogic>, IRoom
{

    #region Fields
    /// <summary>
    /// Returned as RoomKey.
    /// </summary>
    public string battleKey;

    public Transform playerStageEntry;
    /// <summary>
    /// The slot arrays are handed unchanged to CombatantManager.InitialiseSlots whenever a context
    /// is created.
    /// </summary>
    public Transform[] playerSlots;

    public Transform enemyStageEntry;
    public Transform[] enemySlots;

    public Transform npcStageEntry;
    public Transform[] allySlots;

    public BattleRoomCamera battleRoomCamera;

    public static BattleRoomLogic instance;

    public AvatarListenerAdjustment listener;
    [HideInInspector]
    public Transform listenerParentOverride;
    #endregion

    #region Variables

    /// <summary>
    /// Remote avatars keyed by SmartFox user name, created from the RemotePlayer prefab the first
    /// time a user sends chat; no member of this class removes entries.
    /// </summary>
    private Dictionary<string, RemotePlayer> remotePlayers = new Dictionary<string, RemotePlayer>();
    private Dictionary<string, GameObject> mobs = new Dictionary<string, GameObject>();
    #endregion

    #region Component Fields

    public LocalPlayer localPlayer;
    /// <summary>
    /// Last user reported by OnUserEnterRoom; IsInBattleRoom checks it.
    /// </summary>
    SFSUser user;

    #endregion

    #region Properties

    /// <summary>
    /// Gates the keyboard handling in Update; OnUserChat sets it to true.
    /// </summary>
    public bool Initialised { get; private set; }
    #endregion

    #region Event Handling

    public delegate void BattleStateEnteredHandler(Type stateType);
    public delegate void BattleStateExitedHandler(Type stateType);
    /// <summary>
    /// Each event starts with a no-op handler, so raising it without a null check works even when
    /// nothing has subscribed.
    /// </summary>
    public event BattleStateEnteredHandler OnBattleStateEnter = new BattleStateEnteredHandler((Type a) => {});
    public event BattleStateExitedHandler OnBattleStateExit = new BattleStateExitedHandler((Type a) => {});

    public delegate void BattleStateChanged(string s);
    public event BattleStateChanged stateChanged = new BattleStateChanged((string a) => {});

    #region Input Handling
    /// <summary>
    /// Set when the slash key opened chat; a later frame that finds the chat panel prefills "/" and
    /// clears the flag.
    /// </summary>
    bool SlashPressed = false;
    #endregion

    #endregion

    #region Unity Callbacks

    private void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Chat hotkeys, polled each frame. The branches form one else-if chain, so a frame handles at
    /// most one of: Return or slash to open chat when it is closed, Escape or a left click to clear
    /// and hide it when it is open, or the pending slash prefill. For example, pressing slash sets
    /// SlashPressed, and the first later frame with none of the other inputs and the panel present
    /// puts "/" in its input.
    /// </summary>
    private void Update()
    {
        if (!Initialised)
        {
            return;
        }
        // A null result means the chat panel is not shown; the branches below open chat only when
        // it is missing and edit it only when it is present.
        UIChatPanel chatpanel = UIGamePanelManager.Instance.GetComponentInChildren<UIChatPanel>();

        if (Input.GetKeyUp(KeyCode.Return))
        {
            if (!chatpanel)
            {
                UIChatPanel.TryOpenChat(true, Input.GetKeyUp(KeyCode.Slash));
            }
        }
        else if (Input.GetKeyUp(KeyCode.Slash))
        {
            if (!chatpanel)
            {
                UIChatPanel.TryOpenChat(true, Input.GetKeyUp(KeyCode.Slash));
                SlashPressed = true;
            }
        }
        else if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (chatpanel)
            {
                chatpanel.chatInput.value = "";
                chatpanel.Hide();
            }
        }

        else if (Input.GetMouseButtonDown(0))
        {
            if (chatpanel)
            {
                chatpanel.chatInput.value = "";
                chatpanel.OnInputChange();
                chatpanel.Hide();
            }
        }
        else if (SlashPressed)
        {
            // If the panel has not appeared yet, SlashPressed stays set and the prefill is tried
            // again next frame.
            if(chatpanel)
            {
                SlashPressed = false;
                chatpanel.chatInput.value = "/";
                chatpanel.OnInputChange();
            }
        }
    }
    #endregion

    #region Helper Callbacks

    /// <summary>
    /// Builds a fresh context and starts the state machine at JoiningBattleState; JoinBattleRoom
    /// below takes the same steps.
    /// </summary>
    public void InitialiseAndJoinBattleRoom(SFSRoom battleRoom, MobData mobData, Action<bool> onLoaded, Action<float> onLoadingProgressChange) {

        context = CreateContext(mobData, battleRoom, onLoaded, onLoadingProgressChange);

        Run(new JoiningBattleState());

    }

    public void JoinBattleRoom(SFSRoom battleRoom, MobData mobData, Action<bool> onLoaded, Action<float> onLoadingProgressChange) {

        context = CreateContext(mobData, battleRoom, onLoaded, onLoadingProgressChange);

        Run(new JoiningBattleState());
    }

    /// <summary>
    /// The context gets the global SmartFox client, the room, the mob data and both loading
    /// callbacks, and its slots come from the inspector arrays.
    /// </summary>
    private BattleLogicContext CreateContext(MobData mobData, SFSRoom battleRoom, Action<bool> onLoaded, Action<float> onLoadingProgressChange)
    {
        var newContext = new BattleLogicContext(this, Singleton<GameCore>.Instance.SmartFox, battleRoom, mobData, onLoaded, onLoadingProgressChange);
        newContext.CombatantManager.InitialiseSlots(playerSlots, allySlots, enemySlots);
        return newContext;
    }

    // Move selection
    public void OnMoveSelectedHandler(BaseMoveDefn move, Item.ItemDefn item, CombatantViewController target)
    {
        // The current state reacts first and the event fires after, so subscribers see the move
        // once the state has handled it.
        currentState.OnMoveSelected(context, move, item, target);
        onMoveSelected.Fire(new OnMoveSelectedDetails(context, move, item, target));
    }

    /// <summary>
    /// Fired once per OnMoveSelectedHandler call, with all of its arguments bundled.
    /// </summary>
    GameEvent<OnMoveSelectedDetails> onMoveSelected = new GameEvent<OnMoveSelectedDetails>();
    public ISubscribableGameEvent<OnMoveSelectedDetails> OnMoveSelected
    {
        get { return onMoveSelected; }
    }

    #region Debug Methods  

    public bool SupressSideQuests { get; set; }


    /// <summary>
    /// Sends the debug auto-win request for the current battle room, so it needs a context and must
    /// follow a join.
    /// </summary>
    public void AutoWin()
    {
        TAExtensionRequestUtility.Debug_AutoWinBattle(Singleton<GameCore>.Instance.SmartFox, null, context.BattleRoom);
    }
    #endregion

    #endregion

    #region Run Methods

    /// <summary>
    /// A null starting state is ignored; otherwise it becomes current and the driving loop starts
    /// as a coroutine on this object.
    /// </summary>
    private void Run(BaseBattleLogicState startingState)
    {
        if (startingState == null)
        {
            return;
        }
        currentState = startingState;
        StartCoroutine(RunCoroutine());
    }

    /// <summary>
    /// Main state loop. For each state it raises OnBattleStateEnter and stateChanged, starts the
    /// state's coroutine and polls every frame until stateCoroutine is null, which happens when the
    /// state finishes or when StopStateCoroutine cuts it short. After OnBattleStateExit it picks
    /// what comes next: a state that ended without network disconnects SmartFox and stops
    /// everything, a pending flee runs HandleFleeCoroutine, and otherwise the state chooses its
    /// successor. A null successor ends the loop.
    /// </summary>
    private IEnumerator RunCoroutine()
    {
        Debug.Log("[BATTLE] Cheese Cheese Cheese Cheese");
        Debug.Log("[BATTLE] Logged into battle");
        // Currently this constantly checks to see if the state has ended
        while (currentState != null)
        {
            // Start the current state
            Debug.Log("[BATTLE] Entering battle room logic state of type \"" + currentState.GetType().Name + "\"");
            OnBattleStateEnter(currentState.GetType());
            StateChange(currentState.GetType().Name);
            StartStateCoroutine();
            // Waiting on the handle rather than on the state's coroutine lets Run() end the wait
            // early by stopping it.
            while (stateCoroutine != null)
            {
                yield return null;
            }

            OnBattleStateExit(currentState.GetType());

            // This is checked before the flee flag, so a lost connection takes priority over
            // fleeing.
            if (currentState.EndedWithNoNetwork)
            {
                Debug.LogError("[BATTLE] State " + currentState.GetType() + " ended without network connectivity, killing connection");

                // Break the connection
                Singleton<GameCore>.Instance.SmartFox.Disconnect();

                // Force stop
                yield break;
            }

            // Move onto the next state
            if (isPlayerFleeing)
            {
                // HandleFleeCoroutine replaces currentState itself, so GetNextState is skipped for
                // this step.
                yield return StartCoroutine(HandleFleeCoroutine());
            }
            else
            {
                currentState = currentState.GetNextState(context);
            }
        }
        Debug.Log("[BATTLE] Stopped running battle room logic");
    }

    /// <summary>
    /// Does nothing while a state coroutine is still tracked, so two state coroutines never run at
    /// once.
    /// </summary>
    private void StartStateCoroutine()
    {
        if (stateCoroutine != null)
        {
            return;
        }
        stateCoroutine = RunStateCoroutine();
        StartCoroutine(stateCoroutine);
    }

    /// <summary>
    /// Wrapper that clears stateCoroutine when the state's update coroutine returns; that null is
    /// the signal RunCoroutine polls for.
    /// </summary>
    private IEnumerator RunStateCoroutine()
    {
        yield return currentState.UpdateCoroutine(context);
        stateCoroutine = null;
    }

    private void StopStateCoroutine()
    {
        if (stateCoroutine == null)
        {
            return;
        }
        // Clearing the handle after stopping is what releases the wait in RunCoroutine, because
        // the stopped wrapper never reaches its own clearing line.
        StopCoroutine(stateCoroutine);
        stateCoroutine = null;
    }

    /// <summary>
    /// Flee sequence, run in place of the state's normal successor. It reports analytics first. It
    /// then wraps the mob update and the context's on-complete commands in a user transaction named
    /// "BattleFlee", and End must be given that same name. The flag is cleared and
    /// LeavingBattleState set last, so the main loop goes straight on to leaving.
    /// </summary>
    private IEnumerator HandleFleeCoroutine()
    {
        // Log battle flee metric event
        string eventName = "BattleFlee";
        // Metric parameters: the mob type, the player count, the rounds elapsed taken from the
        // current round id, and player counts per profession.
        Plist eventParams = new Plist();
        eventParams.Add("key", context.MobData.TypeKey);
        eventParams.Add("players", context.CombatantManager.NumPlayers);
        eventParams.Add("duration_in_turns", context.RoundState.CurrentRoundId);
        eventParams.Add("no_profession", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.None));
        eventParams.Add("soldier", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.None));
        eventParams.Add("medic", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.Medic));
        eventParams.Add("mechanic", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.Mechanic));
        eventParams.Add("scholar", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.Scholar));
        Log.TrackEvent(eventName, eventParams);

        // The player count becomes the suffix; for example two players against mob type key K
        // gives "Battle:Flee:K:2Player".
        string gaCollectionName = context.CombatantManager.NumPlayers + "Player";
        Log.TrackGA("Battle:Flee:" + context.MobData.TypeKey + ":" + gaCollectionName, null);

        Singleton<Tracking.TrackingManager>.Instance.OnActivity(
            Tracking.ActivityType.BattleFlee);

        // Start the transactions here
        Singleton<Requests.RequestManager>.Instance.UserTransactionStack.Start(context.SmartFox, "BattleFlee");

        context.MobData.UpdateProp(false);

        // This runs on GameCore's coroutine runner rather than on this object, and the flee waits
        // for it to finish before closing the transaction.
        yield return Singleton<GameCore>.Instance.StartCoroutine(context.TryRunOnCompleteCommands());

        // End all the user requests we've batched and persist all the data to the server
        Singleton<Requests.RequestManager>.Instance.UserTransactionStack.End("BattleFlee");

        // Reset the fleeing flag
        isPlayerFleeing = false;

        // Leave the battle
        currentState = new LeavingBattleState();
    }
    #endregion
    
    #region Helper Methods

    /// <summary>
    /// Sends the help signal request for the current battle room; it needs a context.
    /// </summary>
    public void CallForHelp()
    {
        TAExtensionRequestUtility.BattleHelpSignal(Singleton<GameCore>.Instance.SmartFox, null, context.BattleRoom);
    }

    /// <summary>
    /// Forwards the heal data together with the current battle room.
    /// </summary>
    public void OnAetherHeal(BattleHealRequestData data)
    {
        TAExtensionRequestUtility.BattleAetherHeal(Singleton<GameCore>.Instance.SmartFox, null, context.BattleRoom, data);
    }

    /// <summary>
    /// False until a context exists, and after that true only while the local combatant is present
    /// and alive.
    /// </summary>
    public bool CanOpenChat()
    {
        if (context == null)
            return false;
        return  context.CombatantManager != null && context.CombatantManager.Me != null && context.CombatantManager.Me.IsAlive;
    }

    /// <summary>
    /// Requires a context whose CombatantManager.Me is already set.
    /// </summary>
    public Transform GetPlayerTransform()
    {
        Transform transform;
        transform = context.CombatantManager.Me.transform;
        return transform;
    }

    /// <summary>
    /// Flee request. It is ignored during a scene transition or when a flee is already pending.
    /// Otherwise it marks the flee and stops the running state coroutine, so RunCoroutine leaves
    /// its wait on the next frame and runs HandleFleeCoroutine instead of asking the state for a
    /// successor.
    /// </summary>
    public void Run()
    {
        // If we're already fleing, pointless making the player do something
        if (Transition.TransitionManager.IsTransitioning)
        {
            return;
        }
        if (isPlayerFleeing)
        {
            return;
        }
        isPlayerFleeing = true;

        // Kill any other coroutines
        StopStateCoroutine();
    }

    #endregion

    #region Context & State Logic

    /// <summary>
    /// Shared state of the running battle, replaced whenever a join builds a new context; every
    /// state callback receives it.
    /// </summary>
    private BattleLogicContext context;
    private BaseBattleLogicState currentState;

    private bool isPlayerFleeing;

    private bool isStateRunning;

    /// <summary>
    /// Handle of the wrapper from RunStateCoroutine; null means no state is running, and
    /// RunCoroutine waits for that.
    /// </summary>
    private IEnumerator stateCoroutine;

    #endregion

    #region Network Callbacks

    public string RoomKey
    {
        get { return battleKey; }
    }

    public string DisplayedName
    {
        get { return "Battle Yo";  }
    }

    /// <summary>
    /// False before the first state is set, then whatever the current state reports.
    /// </summary>
    public bool IsReady
    {
        get
        {
            if (currentState == null)
            {
                return false;
            }

            return currentState.IsReady;
        }
    }

    public void OnObjectMessage(Sfs2X.Core.BaseEvent evt)
    {
        Debug.LogWarning("[BATTLE] Battle logic currently doesn't handle object messages");
    }

    public void OnConnectionLost(Sfs2X.Core.BaseEvent evt)
    {
        Debug.LogWarning("[BATTLE] Battle logic currently doesn't handle server connection loss");
    }

    public void OnUserVariableUpdate(Sfs2X.Core.BaseEvent evt)
    {
    }

    /// <summary>
    /// Routes room-variable changes into the current state. Per-user variables are named after the
    /// user: when "&lt;name&gt;_action" changed, its value picks the handler, so "move" hands the
    /// SFSObject in "&lt;name&gt;_status" to OnReceivedPcMoveResults and "heal" calls OnAetherHeal,
    /// and other values are ignored. After that, a changed "updateType" selects a battle-wide
    /// update. Nothing is handled before a state exists.
    /// </summary>
    public void OnRoomVariableUpdate(Sfs2X.Core.BaseEvent evt)
    {
        if (currentState == null)
        {
            Debug.LogWarning("[BATTLE] Ignoring room update because no battle state has been set yet");
            return;
        }

        // Names of the variables changed in this update; only membership is tested.
        var changedVariables = (ArrayList)evt.Params["changedVars"];

        var room = evt.Params["room"] as SFSRoom;

        // Check each user was changed
        foreach (SFSUser user in room.UserList)
        {
            // If an action message didn't come through to the other clients then they can't show it happening
            if (changedVariables.Contains(user.Name + "_action"))
            {
                // Check what type of move came through
                var actionType = room.GetVariable(user.Name + "_action").GetStringValue();
                switch (actionType)
                {
                    case "move":
                        // Simple pass the information through to the move state
                        currentState.OnReceivedPcMoveResults(
                            context,  user, room.GetVariable(user.Name + "_status").GetSFSObjectValue());
                        break;
                    case "heal":
                        // Simple pass the information through to the heal state
                        currentState.OnAetherHeal(context);
                        break;

                }
            }
        }

        // Check global meta variables that are set throughout the battle
        if (changedVariables.Contains("updateType"))
        {
            RoomVariable updateTypeVariable;
            // This is read through the context rather than the event's room, and if the read fails
            // the whole battle-wide part is skipped.
            if (!context.TryGetRoomVariable("updateType", out updateTypeVariable))
            {
                Debug.LogWarning("[BATTLE] Ignoring room update because no update type was specified");
                return;
            }

            var updateType = updateTypeVariable.GetStringValue();
            switch (updateType)
            {
                // Which parts need updating
                case "refreshPcs":
                    // Each kind of health sync runs only where the current state allows it, so a
                    // refresh may update players, NPCs, both or neither.
                    if (currentState != null)
                    {
                        // Check if we're in a state that it's okay to update health of pcs
                        if (currentState.CanShowPlayerEnterOrExit)
                        {
                            context.SyncUsers(BaseCombatantState.UpdateType.HealthOnly);
                        }
                        // Check if we're in a state that you can apply changes to NPCs mid-battle
                        if (currentState.CanScaleEnemyHealth)
                        {
                            context.SyncNpcs(BaseCombatantState.UpdateType.HealthOnly);
                        }
                    }
                    break;

                case "help":
                    // The help signal shows only when the state allows player enter or exit
                    // display and the acting user can be read from the room variables.
                    User callForHelpPCUser;
                    // Check if we're in a state that it's okay to update health of pcs, and that we got a valid user
                    if (currentState != null && currentState.CanShowPlayerEnterOrExit && context.TryGetActingUserFromRoomVars(out callForHelpPCUser))
                    {
                        context.ShowHelpSignal(callForHelpPCUser);
                    }
                    break;

                    // The round is over
                case "end":
                    currentState.OnReceivedEndRoundResults();
                    break;
            }

            // Unknown update types also reach this line and are only logged.
            Debug.Log("[BATTLE] Handled room update of type \"" + updateType + "\"");
        }
    }

    /// <summary>
    /// Raises stateChanged; RunCoroutine calls it with the short type name of each state it enters.
    /// </summary>
    public void StateChange(string state)
    {
        stateChanged(state);
    }

    /// <summary>
    /// Handles chat messages, which arrive as a three-letter type, one separator character and a
    /// body; for example "TLK hello" is type TLK with body "hello". The sender gets a RemotePlayer
    /// entry on their first message. The body then becomes chat-box text according to its type:
    /// emotes, speech, announcements, combat hits and misses, item use and profession use.
    /// </summary>
    public void OnUserChat(Sfs2X.Core.BaseEvent evt)
    {
        Initialised = true;
        if (!Initialised)
        {
            return;
        }

        User sender = (User)evt.Params["sender"];
        List<UserVariable> uv = sender.GetVariables();

        AvatarConfig config = null;
        
        // Gender for the emote pronouns comes from the sender's "avatar" user variable; a sender
        // without one keeps a null config and gets male pronouns.
        UserVariable avatarVariable = uv.Find(v => v.Name == "avatar");
        string playerAvatar = avatarVariable != null ? avatarVariable.GetStringValue() : null;
        if (playerAvatar != null)
            config = AvatarConfig.ParseConfig(playerAvatar);

        // Any sender not yet known, the local user included, gets a RemotePlayer instantiated from
        // Resources.
        if (!remotePlayers.ContainsKey(sender.Name))
        {
            GameObject newRemotePlayer = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/RemotePlayer")) as GameObject;
            RemotePlayer rp = newRemotePlayer.GetComponent<RemotePlayer>();
            remotePlayers[sender.Name] = rp;
        }

        string chatSenderName = UIPlayerInfoPanel.GetDisplayableCharacterName(sender);

        // Notify of message
        string message = evt.Params["message"] as string;

        Debug.Log("recieved message from " + sender.Name);
        Debug.Log("Message: " + message);

        // Messages shorter than four characters are dropped, and a message of exactly four leaves
        // an empty body.
        if (message == null || message.Length < 4)
        {
            return;
        }

        string messageType = message.Substring(0, Mathf.Min(message.Length, 3));



        // Index 3 is skipped as the separator between type and body.
        string chatInput = message.Substring(4);
        string outputText = "";

        switch (messageType)
        {
            //Emote
            case "EMO":

                // The emote body is parsed as: the command, a space, one more character, then the
                // actor up to the next '/'. The target starts after that '/' and one more
                // character, and stray '/' are trimmed. For command "wave" and actor "Alice", the
                // actor starts at index 6 and the target at 4 + 4 + 5 = 13. Any missing piece ends
                // the case with no output.
                int commandEnd = chatInput.IndexOf(' ');
                if (commandEnd < 0)
                {
                    break;
                }
                string command = chatInput.Substring(0, commandEnd);
                string commandWithSlash = "/" + command;
                if (command.Length + 2 > chatInput.Length)
                {
                    break;
                }
                string actor = chatInput.Substring(command.Length + 2);
                int actorEnd = actor.IndexOf('/');
                if (actorEnd < 0)
                {
                    break;
                }
                actor = actor.Substring(0, actorEnd);
                int targetStart = command.Length + 4 + actor.Length;
                if (targetStart > chatInput.Length)
                {
                    break;
                }
                string target = chatInput.Substring(targetStart);
                target = target.Trim(new char[] { '/' });

                Debug.Log("ACTION: " + command);
                Debug.Log("ACTOR: " + actor);
                Debug.Log("TARGET: " + target);

                // Only emotes listed in UIChatBox.emotes produce text, and the lookup key includes
                // the leading slash.
                if (UIChatBox.emotes.ContainsKey(commandWithSlash))
                {

                    UIChatBox.EmoteCommand emoteCommand = UIChatBox.emotes[commandWithSlash];
                    bool isFemale = config != null && config.gender.ToString() == "F" ? true : false;

                    // Template choice: with no target, the sender's own client uses the
                    // first-person text and everyone else the third-person text; a target equal to
                    // the local user's display name uses SP; any other target uses the first- or
                    // third-person target text.
                    if (string.IsNullOrEmpty(target))
                    {
                        outputText = sender.IsItMe ? emoteCommand.FS1PNoTarget : emoteCommand.TPNoTarget;
                    }
                    else
                    {
                        string myName = UIPlayerInfoPanel.GetDisplayableCharacterName(Singleton<GameCore>.Instance.SmartFox.MySelf);
                        if (target == myName)
                            outputText = emoteCommand.SP;
                        else
                            outputText = sender.IsItMe ? emoteCommand.FS1PTarget : emoteCommand.TPTarget;
                    }

                    // Template slots: {0} is the actor and {1} the target, followed by the
                    // possessive, object and subject pronouns for the sender's gender.
                    outputText = string.Format(outputText, 
                                                actor, 
                                                target, 
                                                isFemale ? "her" : "his",
                                                isFemale ? "her" : "him",
                                                isFemale ? "she" : "he");

                    //First letter toUpper
                    if (outputText.Length > 0)
                    {
                        char c = Char.ToUpper(outputText[0]);
                        outputText = c + outputText.Substring(1);
                    }

                    UIChatBox.ProcessStaticChatSpeech(outputText, UIChatBox.ChatMessageType.emote);

                    //Emote Animation
                    if (emoteCommand.isAnimated)
                    {
                        // Local Player has done an emote, play the emote immediately
                        if (sender.IsItMe)
                        {
                            ExplorableRoomLogic.instance.localPlayer.Emote(command.ToUpper(), emoteCommand.animationPath);
                        }
                        // Remote player has done an emote and needs to be told
                        else
                        {
                            // The entry exists because every sender was added to remotePlayers
                            // earlier in this method.
                            remotePlayers[sender.Name].Emote(command.ToUpper(), emoteCommand.animationPath);
                        }
                    }

                }
                break;
        //Talk
        case "TLK":

                // An empty body, which comes from a message of exactly four characters, shows
                // nothing.
                if (chatInput.Length == 0)
                {
                    break;
                }

                // The tone comes from the ending, with later checks overriding earlier ones: '?'
                // asks, '!' exclaims and '!!' shouts. A shout is also forced when at least 80% of
                // the letters are upper case. "HELLO there" has 5 of 10 letters upper case and
                // stays a statement, "STOP it" has 4 of 6, about 67%, and also stays one, while
                // "STOP" is 100% and becomes a shout.
                UIChatBox.ChatMessageType type = UIChatBox.ChatMessageType.statement;
                string suffix = "...";

                if (chatInput[chatInput.Length - 1] == '?')
                {
                    type = UIChatBox.ChatMessageType.question;
                    suffix = "?";
                }

                if (chatInput[chatInput.Length - 1] == '!')
                {
                    type = UIChatBox.ChatMessageType.exclamation;
                    suffix = "!";
                }

                if ((chatInput[chatInput.Length - 1] == '!') && (chatInput.Length > 1) && (chatInput[chatInput.Length - 2] == '!'))
                {
                    type = UIChatBox.ChatMessageType.shout;
                    suffix = "!!!";
                }

                // Only letters are counted, so digits, spaces and punctuation fall in neither
                // tally, and a body with no upper-case letters skips the ratio test.
                int uppercaseCharacterCount = 0;
                int lowercaseCharacterCount = 0;
                for (int i = 0; i < chatInput.Length; i++)
                {
                    if (Char.IsUpper(chatInput[i]))
                    {
                        uppercaseCharacterCount++;
                    }
                    else if(Char.IsLower(chatInput[i]))
                    {
                        lowercaseCharacterCount++;
                    }
                }
                if (uppercaseCharacterCount > 0 && ((float)uppercaseCharacterCount / (float)(uppercaseCharacterCount + lowercaseCharacterCount)) >= 0.8f)
                {

                    type = UIChatBox.ChatMessageType.shout;
                    suffix = "!!!";
                }

                // The sender's own client sees second-person text, and everyone else sees the
                // sender's display name.
                switch (type)
                {
                    case UIChatBox.ChatMessageType.statement:
                        outputText = string.Format(sender.IsItMe ? "You say \"{1}\"" : "{0} says \"{1}\"", chatSenderName, chatInput);
                        break;
                    case UIChatBox.ChatMessageType.question:
                        outputText = string.Format(sender.IsItMe ? "You ask \"{1}\"" : "{0} asks \"{1}\"", chatSenderName, chatInput);
                        break;
                    case UIChatBox.ChatMessageType.exclamation:
                        outputText = string.Format(sender.IsItMe ? "You exclaim \"{1}\"" : "{0} exclaims \"{1}\"", chatSenderName, chatInput);
                        break;
                    case UIChatBox.ChatMessageType.shout:
                        outputText = string.Format(sender.IsItMe ? "You shout \"{1}\"" : "{0} shouts \"{1}\"", chatSenderName, chatInput);
                        break;
                    default:
                        break;
                }

                // With chat disabled the message is dropped after the text is built, so neither
                // the chat box nor the speech bubble shows.
                if (!Singleton<GameCore>.Instance.ChatEnabled)
                {
                    return;
                }
                if (sender.IsItMe)
                {
                    // This is the local player
                    UIChatBox.ProcessStaticChatSpeech(outputText, type);
                }
                // Remote player has spoken and needs to be shown
                else
                {
                    // Remote senders also get a speech bubble, which shows only the tone suffix
                    // and not the message text.
                    remotePlayers[sender.Name].Speak(suffix, DialogOptions.Originator.remote);
                    UIChatBox.ProcessStaticChatSpeech(outputText, type);
                }
                break;

            //Announce
            case "ANN":
                // Announcements and combat lines show the body unchanged.
                UIChatBox.ProcessStaticChatSpeech(chatInput, UIChatBox.ChatMessageType.announcement);
                break;

            //Miss
            case "MIS":
                UIChatBox.ProcessStaticChatSpeech(chatInput, UIChatBox.ChatMessageType.combat_miss);
                break;

            //Hit
            case "HIT":
                UIChatBox.ProcessStaticChatSpeech(chatInput, UIChatBox.ChatMessageType.combat_hit);
                break;

            //Item
            case "ITM":
                UIChatBox.ProcessStaticChatSpeech(chatInput, UIChatBox.ChatMessageType.use_item);
                break;

            //Profession
            case "PRS":
                // Profession messages are shown only on the sender's own client.
                if(sender.IsItMe)
                {
                    UIChatBox.ProcessStaticChatSpeech(chatInput, UIChatBox.ChatMessageType.use_item);
                }
                break;

            default:
                break;
        }
    }
    #endregion

    #region ExplorableRoom Interface Calls 
    // Battle Rooms don't do any of this, these auto functions were just interferring with the transition
    public bool IsInBattleRoom()
    {
        // True only when the last user-enter event was for the local user.
        return user != null && user.IsItMe;
    }

    public void OnUserEnterRoom(Sfs2X.Core.BaseEvent evt)
    {
        // Kept for IsInBattleRoom; the event is otherwise not acted on.
        user = (SFSUser)evt.Params["user"];
        Debug.LogWarning("[BATTLE] Battle logic currently doesn't handle user enter events");
    }

    public void OnUserExitRoom(Sfs2X.Core.BaseEvent evt)
    {
        Debug.LogWarning("[BATTLE] Battle logic currently doesn't handle user exit events");
    }

    public void ForcePlayerUnlock()
    {
        Debug.LogWarning("[BATTLE] Battle logic current doesn't handle player (un)locking");
    }


    public void SetPlayerLock(bool locked)
    {
        Debug.LogWarning("[BATTLE] Battle logic current doesn't handle player (un)locking");
    }
    #endregion
}

/// <summary>
/// Snapshot of one move selection, passed to OnMoveSelected subscribers together with the context
/// it was made in.
/// </summary>
public struct OnMoveSelectedDetails
{
    public BattleLogicContext context;
    public BaseMoveDefn move;
    public Item.ItemDefn item;
    public CombatantViewController target;

    public OnMoveSelectedDetails(BattleLogicContext context, BaseMoveDefn move, Item.ItemDefn item, CombatantViewController target)
    {
        this.context = context;
        this.move = move;
        this.item = item;
        this.target = target;
    }
}

}
