/*
 * Holds the shared state of one battle and turns the battle room's SmartFox variables into updates
 * on CombatantManager and RoundState. The Sync and PlayOut methods read each user's
 * "<name>_status" room variable or the "npcs" array and pass each state object found to a
 * callback. They then let the manager drop combatants that are no longer present. Construction
 * starts a ping coroutine on the given MonoBehaviour that runs while the round's win state is
 * Pending. The UI panel and avatar listener are attached later through setters that ignore null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using UnityEngine;
using Xml;

namespace Battle
{
    public class BattleLogicContext
    {
        /// <summary>
        /// Selects which entries of the "npcs" room array reach the callback in
        /// ExecuteOnAllFoundNpcStates; entries without a readable ally flag are skipped under every
        /// filter.
        /// </summary>
        public enum NpcFilter
        {
            All,
            EnemiesOnly,
            AlliesOnly
        }

        private float loadingProgress;
        /// <summary>
        /// Invoked on every LoadingProgress assignment, including the 0 set by the constructor, so
        /// it must be non-null when the context is built.
        /// </summary>
        private Action<float> onLoadingProgressChange;

        public MonoBehaviour MonoBehaviour { get; private set; }
        public SmartFox SmartFox { get; private set; }
        public MobData MobData { get; private set; }
        public CombatantManager CombatantManager { get; private set; }
        public RoundState RoundState { get; private set; }
        public XMLNode RewardsNode { get; private set; }
        public string LootTableKey { get; private set; }
        /// <summary>
        /// Rating per id read from the "stars" room variable; null until SyncBattleStarsRating
        /// first runs.
        /// </summary>
        public Dictionary<int, float> BattleStarsRating { get; private set; }
        public int BattleDifficulty { get; private set; }
        public AudioService AudioManager { get; private set; }
        public SFSRoom BattleRoom { get; private set; }
        public AvatarListenerAdjustment AvatarListener { get; private set; }
        public UIBattlePanel UiPanel { get; private set; }
        private bool IsUiCreated { get; set; }
        public Action<bool> OnLoaded { get; private set; }
        public float LoadingProgress
        {
            get
            {
                return loadingProgress;
            }
            set
            {
                loadingProgress = value;
                onLoadingProgressChange.Invoke(value);
            }
        }

        public float StartTime { get; set; }

        /// <summary>
        /// Order matters here: RoundState, SmartFox and BattleRoom are assigned before the ping
        /// coroutine starts, because StartCoroutine runs it up to its first yield at once, reading
        /// the win state and sending the first ping.
        /// </summary>
        public BattleLogicContext(MonoBehaviour mb, SmartFox smartFox, SFSRoom battleRoom, MobData mobData, Action<bool> onLoaded, Action<float> onLoadingProgressChange)
        {
            MonoBehaviour = mb;
            SmartFox = smartFox;
            MobData = mobData;
            RoundState = new RoundState();
            CombatantManager = new CombatantManager();
            AudioManager = AudioService.Instance;
            BattleRoom = battleRoom;
            AvatarListener = null;
            UiPanel = null;
            IsUiCreated = false;
            OnLoaded = onLoaded;
            this.onLoadingProgressChange = onLoadingProgressChange;
            LoadingProgress = 0;
            MonoBehaviour.StartCoroutine(BattlePingCoroutine());
        }

        /// <summary>
        /// A null panel is ignored and the previous one kept; a non-null one is also handed to
        /// CombatantManager so both use the same panel.
        /// </summary>
        public void SetUiPanel(UIBattlePanel uiPanel)
        {
            if (uiPanel == null)
            {
                return;
            }

            UiPanel = uiPanel;
            CombatantManager.SetUiPanel(uiPanel);
        }

        /// <summary>
        /// Returns at once if IsUiCreated is set; otherwise waits for the UI instantiation
        /// coroutine, then polls once per frame until the HUD object exists before switching it to
        /// battle mode.
        /// </summary>
        public IEnumerator CreateUICoroutine()
        {
            if (IsUiCreated)
            {
                yield break;
            }

            yield return MonoBehaviour.StartCoroutine(UIGamePanelManager.InstantiateUICoroutine(false, null));
            while (!UIGamePanelManager.Instance.TheHUD)
            {
                yield return null;
            }

            UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Battle;
            IsUiCreated = false;
        }

        /// <summary>
        /// A null listener is ignored and the previous one kept.
        /// </summary>
        public void SetAvatarListener(AvatarListenerAdjustment avatarListener)
        {
            if (avatarListener == null)
            {
                return;
            }

            AvatarListener = avatarListener;
        }

        /// <summary>
        /// Reads the acting user's id from the "userId" room variable and looks it up in the battle
        /// room; false when the variable is missing or no user in the room has that id.
        /// </summary>
        public bool TryGetActingUserFromRoomVars(out User user)
        {
            user = null;
            RoomVariable roomVar;
            if (!TryGetRoomVariable("userId", out roomVar))
            {
                return false;
            }

            user = BattleRoom.GetUserById(roomVar.GetIntValue());
            return user != null;
        }

        /// <summary>
        /// Gives false for a null user without logging, and false with an error log when the user
        /// lacks the variable.
        /// </summary>
        public static bool TryGetUserVariable(string varName, User user, out UserVariable userVar)
        {
            userVar = null;
            if (user == null)
            {
                return false;
            }

            userVar = user.GetVariable(varName);
            if (userVar != null)
            {
                return true;
            }
            
            Debug.LogError("[BATTLE] Could not find user var named \"" + varName + "\" for user \"" + user.Name + "\"");
            return false;
        }

        /// <summary>
        /// The round id is captured before the lookup so the turn is tied to the round current at
        /// the call; the given result object is used as the PC's state rather than the room's
        /// status variable.
        /// </summary>
        public void PlayOutUserTurn(User user, ISFSObject result)
        {
            var roundId = RoundState.CurrentRoundId;
            ExecuteOnFoundPcState(user, result, (stateObj) =>
            {
                var maxTimeToWaitForMoveDownload = CalculateMaxTimeToWaitForMoveDownload(true);
                CombatantManager.PlayOutPcTurn(MonoBehaviour, user, roundId, stateObj, maxTimeToWaitForMoveDownload, BattleRoom);
            });
        }

        /// <summary>
        /// Plays every room user's turn from that user's "&lt;name&gt;_status" room variable; the
        /// wait limit is recomputed against the current time for each user.
        /// </summary>
        public void PlayOutUserTurns()
        {
            var roundId = RoundState.CurrentRoundId;
             ExecuteOnAllFoundPcStates((u, stateObj) =>
            {
                var maxTimeToWaitForMoveDownload = CalculateMaxTimeToWaitForMoveDownload(true);
                CombatantManager.PlayOutPcTurn(MonoBehaviour, u, roundId, stateObj, maxTimeToWaitForMoveDownload, BattleRoom);
            });
        }

        /// <summary>
        /// NPC states come from the "npcs" room array, narrowed by filter; NPCs get the 20 second
        /// buffer instead of the 10 used for users.
        /// </summary>
        public void PlayOutNpcTurns(NpcFilter filter = NpcFilter.All)
        {
            var roundId = RoundState.CurrentRoundId;
            ExecuteOnAllFoundNpcStates((stateObj) =>
            {
                var maxTimeToWaitForMoveDownload = CalculateMaxTimeToWaitForMoveDownload(false);
                CombatantManager.PlayOutNpcTurn(MonoBehaviour, roundId, stateObj, maxTimeToWaitForMoveDownload, BattleRoom);
            }, filter);
        }

        /// <summary>
        /// Applies the given result as the full state of one user's combatant; if the user has left
        /// the room, that combatant is removed instead.
        /// </summary>
        public void SyncUser(User user, ISFSObject result)
        {
            CombatantViewController controller;
            ExecuteOnFoundPcState(user, result, (stateObj) =>
            {
                CombatantManager.UpdatePc(user, stateObj, BaseCombatantState.UpdateType.All,  BattleRoom, out controller);
            });
        }

        /// <summary>
        /// Updates every PC from its status variable with the given update type; PCs whose users
        /// are gone are removed afterwards.
        /// </summary>
        public void SyncUsers(BaseCombatantState.UpdateType updateType)
        {
            CombatantViewController controller;
            ExecuteOnAllFoundPcStates((u, stateObj) =>
            {
                CombatantManager.UpdatePc(u, stateObj, updateType, BattleRoom, out controller);
            });
        }

        // Returns a list of all targets whose health was updated
        public List<CombatantViewController> SyncForAetherHeal()
        {
            // Both passes add to this captured list: PCs come before allied NPCs, and only
            // controllers for which the health-only update returned true are added.
            var combatants = new List<CombatantViewController>();
            CombatantViewController c;
            
            ExecuteOnAllFoundPcStates((u, stateObj) =>
            {
                if (CombatantManager.UpdatePc(u, stateObj, BaseCombatantState.UpdateType.HealthOnly, BattleRoom, out c))
                {
                    combatants.Add(c);
                }
            });

            ExecuteOnAllFoundNpcStates(stateObj =>
            {
                if (CombatantManager.UpdateNpc(stateObj, BaseCombatantState.UpdateType.HealthOnly, BattleRoom, out c))
                {
                    combatants.Add(c);
                }
            }, NpcFilter.AlliesOnly);

            return combatants;
        }

        /// <summary>
        /// Users are synced before all NPCs, enemies and allies alike, with the same update type.
        /// </summary>
        public void SyncCombatants(BaseCombatantState.UpdateType updateType = BaseCombatantState.UpdateType.All)
        {
            CombatantViewController controller;
            SyncUsers(updateType);
            ExecuteOnAllFoundNpcStates((stateObj) =>
            {
                CombatantManager.UpdateNpc(stateObj, updateType, BattleRoom, out controller);
            }, NpcFilter.All);
        }

        public void SyncNpcs(BaseCombatantState.UpdateType updateType)
        {
            CombatantViewController controller;
            ExecuteOnAllFoundNpcStates((stateObj) =>
            {
                CombatantManager.UpdateNpc(stateObj, updateType, BattleRoom, out controller);
            }, NpcFilter.All);
        }

        /// <summary>
        /// If the room variable is missing, a warning is logged and the previous round state is
        /// kept; the rewards, loot table and difficulty syncs below behave the same way.
        /// </summary>
        public void SyncRoundState()
        {
            RoomVariable roomVar;
            if (TryGetRoomVariable("roundState", out roomVar))
            {
                RoundState.Update(roomVar.GetSFSObjectValue());
            }
        }

        public void SyncRewardsNode()
        {
            RoomVariable roomVar;
            if (TryGetRoomVariable("rewards", out roomVar))
            {
                RewardsNode = XMLNodeHandler.convert(roomVar.GetStringValue());
            }
        }

        public void SyncLootTable()
        {
            RoomVariable roomVar;
            if (TryGetRoomVariable("lootTableKey", out roomVar))
            {
                LootTableKey = roomVar.GetStringValue();
            }
        }

        /// <summary>
        /// The dictionary is created once and only written to. Each entry in the "stars" array sets
        /// or replaces the rating for its id, and ids missing from a later array keep their old
        /// rating. Example: after [{id 1, 2.5}] and then [{id 2, 3}], it holds 1→2.5 and 2→3.
        /// </summary>
        public void SyncBattleStarsRating()
        {
            if (BattleStarsRating == null)
            {
                BattleStarsRating = new Dictionary<int, float>();
            }

            RoomVariable roomVar;
            if (TryGetRoomVariable("stars", out roomVar))
            {
                foreach (SFSObject sfsRating in roomVar.GetSFSArrayValue())
                {
                    var pId = sfsRating.GetInt("id");
                    var rating = sfsRating.GetFloat("rating");
                    BattleStarsRating[pId] = rating;
                }
            }
        }

        public void SyncDifficulty()
        {
            RoomVariable roomVar;
            if (TryGetRoomVariable("difficulty", out roomVar))
            {
                BattleDifficulty = roomVar.GetIntValue();
            }
        }

        public void ShowHelpSignal(User user)
        {
            ShowChat(user, "HELP!!!");
        }

        /// <summary>
        /// Does nothing when the user has no combatant controller; the message is spoken with
        /// phrase type "exclaimsmall" and isNpc false, whatever the originator.
        /// </summary>
        public void ShowChat(User user, string message, DialogOptions.Originator originator = DialogOptions.Originator.npc)
        {
            CombatantViewController controller;
            if (!CombatantManager.TryFindController(user, out controller))
            {
                return;
            }

            controller.Speak(message, isNpc: false, originator: originator, phraseType: "exclaimsmall");
        }

        /// <summary>
        /// Completes at once when the room or its "battlecomplete" variable is missing, or when the
        /// command string is empty. Otherwise it runs the commands and yields frame by frame until
        /// their completion callback sets ready.
        /// </summary>
        public IEnumerator TryRunOnCompleteCommands()
        {
            if (BattleRoom != null && BattleRoom.ContainsVariable("battlecomplete"))
            {
                string commands = BattleRoom.GetVariable("battlecomplete").GetStringValue();
                bool ready = false;
                if (!string.IsNullOrEmpty(commands))
                {
                    CommandManager.Instance.ExecuteCommands(commands, () => ready = true);
                }
                else
                {
                    ready = true;
                }

                while (!ready)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// The local BattleRoomLogic is told of the new state before the request is sent and does
        /// not wait for a reply; the request goes through GameCore's SmartFox, not the SmartFox
        /// held by this context.
        /// </summary>
        public void SetUserBattleState(string value)
        {
            var sfsObj = new SFSObject();
            sfsObj.PutUtfString("battleState", value);
            Singleton<BattleRoomLogic>.Instance.StateChange(value);
            var sfsRequest = new ExtensionRequest("BATTLE_SET_BATTLESTATE", sfsObj, BattleRoom);
            Singleton<GameCore>.Instance.SmartFox.Send(sfsRequest);
        }

        /// <summary>
        /// Shared lookup for all room-variable reads here: a null BattleRoom gives false silently,
        /// and a missing variable gives false with a warning.
        /// </summary>
        public bool TryGetRoomVariable(string varName, out RoomVariable roomVar)
        {
            roomVar = null;
            if (BattleRoom == null)
            {
                return false;
            }

            roomVar = BattleRoom.GetVariable(varName);
            if (roomVar != null)
            {
                return true;
            }

            Debug.LogWarning("[BATTLE] Could not find room var named \"" + varName + "\"");
            return false;
        }

        /// <summary>
        /// False when the "pcs" variable is missing or holds a null or empty array.
        /// </summary>
        private bool TryGetPcArr(out ISFSArray arr)
        {
            arr = null;
            
            RoomVariable roomVar;
            if (!TryGetRoomVariable("pcs", out roomVar))
            {
                return false;
            }

            arr = roomVar.GetSFSArrayValue();
            return arr != null && arr.Count > 0;
        }
        
        /// <summary>
        /// Linear scan returning the first entry whose combatant id matches; entries without a
        /// readable id are skipped, and InvalidId or an empty array gives false.
        /// </summary>
        private static bool TryFindPcObj(ISFSArray pcObjs, int combatantId, out ISFSObject obj)
        {
            obj = null;

            if (combatantId == BaseCombatantState.InvalidId)
            {
                return false;
            }

            if (pcObjs == null || pcObjs.Count <= 0)
            {
                return false;
            }

            for (var i = 0; i < pcObjs.Count; i++)
            {
                int id;
                var o = pcObjs.GetSFSObject(i);
                if (PlayableCombatantState.TryGetCombatantId(o, out id))
                {
                    if (combatantId != id) continue;
                    obj = o;
                    break;
                }
            }

            return obj != null;
        }

        /// <summary>
        /// Sends an empty BATTLE_PING request every 5 seconds; WinState is checked before each
        /// send, so the first check after the round leaves Pending ends pinging.
        /// </summary>
        private IEnumerator BattlePingCoroutine()
        {
            while (RoundState.WinState == RoundState.WinStateType.Pending)
            {
                SmartFox.Send(new ExtensionRequest("BATTLE_PING", new SFSObject(), BattleRoom));
                yield return new WaitForSeconds(5);
            }
        }
        
        /// <summary>
        /// Seconds left until RoundEndTime plus a buffer of 10 for players or 20 for NPCs. Example:
        /// with 15 seconds left, a player waits up to 25 and an NPC up to 35; with the end 3
        /// seconds past, a player gets 7.
        /// </summary>
        private float CalculateMaxTimeToWaitForMoveDownload(bool isPlayer)
        {
            var longestPossibleRoundLength = (float)(RoundState.RoundEndTime - Singleton<GameCore>.Instance.CurrentTime).TotalSeconds;
            var arbitraryBufferBlankMoveTime = isPlayer ? 10.0f : 20.0f;
            return longestPossibleRoundLength + arbitraryBufferBlankMoveTime;
        }

        /// <summary>
        /// A missing or empty "npcs" array returns early, so no NPC is removed on that call either.
        /// </summary>
        private void ExecuteOnAllFoundNpcStates(Action<ISFSObject> onFoundLatestState, NpcFilter filter)
        {
            RoomVariable roomVar;
            if (!TryGetRoomVariable("npcs", out roomVar))
            {
                return;
            }

            var statuses = roomVar.GetSFSArrayValue();
            if (statuses == null || statuses.Count <= 0)
            {
                return;
            }

            for (var i = 0; i < statuses.Count; i++)
            {
                var stateObj = statuses.GetSFSObject(i);
                bool isAlly;
                if (stateObj == null || !NonPlayableCombatantState.TryGetIsAlly(stateObj, out isAlly))
                {
                    continue;
                }

                if (filter == NpcFilter.EnemiesOnly && isAlly)
                {
                    continue;
                }

                if (filter == NpcFilter.AlliesOnly && !isAlly)
                {
                    continue;
                }

                onFoundLatestState(stateObj);
            }

            // The whole array is passed, including entries skipped by the filter or lacking an
            // ally flag.
            CombatantManager.RemoveAllNotFoundNpcs(statuses);
        }
        
        /// <summary>
        /// A null user or callback returns first. A user no longer in the room has the PC removed,
        /// and a user in the room without a combatant id is left alone. Otherwise the callback gets
        /// result unchanged.
        /// </summary>
        private void ExecuteOnFoundPcState(User user, ISFSObject result, Action<ISFSObject> onFoundLatestState)
        {
            if (user == null || onFoundLatestState == null)
            {
                return;
            }

            var isUserInRoom = BattleRoom.UserList.Exists(u => u == user);
            if (isUserInRoom)
            {
                int combatantId;
                if (!PlayableCombatantState.TryGetCombatantId(user, out combatantId))
                {
                    return;
                }

                onFoundLatestState(result);
            }
            else
            {
                CombatantManager.RemovePc(user);
            }
        }

        /// <summary>
        /// Users without a "&lt;name&gt;_status" variable are logged and skipped, but they stay in
        /// the list passed to RemoveAllNotFoundPcs afterwards.
        /// </summary>
        private void ExecuteOnAllFoundPcStates(Action<User, ISFSObject> onFoundLatestState)
        {
            if (onFoundLatestState == null)
            {
                return;
            }

            var users = BattleRoom.UserList;

            foreach (var user in users)
            {
                var userVariable = BattleRoom.GetVariable(user.Name + "_status");
                if (userVariable == null)
                {
                    Debug.LogError("USERS _STATUS VAR IS NULL " + user.Name);
                    continue;
                }

                onFoundLatestState(user, userVariable.GetSFSObjectValue());
            }

            CombatantManager.RemoveAllNotFoundPcs(users);
        }
    }
}
