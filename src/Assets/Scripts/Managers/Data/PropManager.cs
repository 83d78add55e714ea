/*
 * Caches each room's XML configuration layers, the dialogue graphs for each prop and the loaded
 * rules, and turns prop and rule changes into server transactions and quest events. A prop change
 * in the current explorable room goes straight to the room logic. A coroutine then waits for the
 * Prop to exist and, for user-saved props, writes its user XML into the cached user room config
 * and queues that whole config as a room update. A change to a prop in any other room edits cached
 * XML, may queue a prop transaction and raises a quest event. CacheRoomConfig has to run for a
 * room before its quest config or user writes take effect.
 */
using BeldaRel;
using InteractionSystem.Manager.Rules;
using System;
using System.Collections;
using System.Collections.Generic;
using CoreRequests = Requests;
using System.Text;
using UnityEngine;

namespace InteractionSystem.Manager
{
    public class PropManager : MonoBehaviour
    {
        /// <summary>
        /// Lazily creates a persistent "_PropManager" object on first access; the Unity bool test
        /// also treats a destroyed component as absent, so a new one is made.
        /// </summary>
        public static PropManager Instance
        {
            get
            {
                if (instance)
                {
                    return instance;
                }

                var go = new GameObject("_PropManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<PropManager>();

                return instance;
            }
        }
        /// <summary>
        /// Lets callers check for a manager without the creating side effect of Instance.
        /// </summary>
        public static bool Exists
        {
            get { return instance != null; }
        }

        private static PropManager instance;

        /// <summary>
        /// Keyed by room key; entries are created only by CacheRoomConfig and removed only by
        /// ClearCachedProps.
        /// </summary>
        private Dictionary<string, RoomConfigState> roomConfigs = new Dictionary<string, RoomConfigState>();
        private List<Rule> rules = new List<Rule>();
        /// <summary>
        /// Outer key is the prop key, inner key is the graph name (for example "Default",
        /// "Default_Item" or an item key).
        /// </summary>
        private Dictionary<string, Dictionary<string, ExecutionGraph>> dialogues = new Dictionary<string, Dictionary<string, ExecutionGraph>>();

        /// <summary>
        /// Read from GameCore on every use and passed as the connection when transactions are
        /// queued.
        /// </summary>
        private Sfs2X.SmartFox smartFox
        {
            get { return Singleton<GameCore>.Instance.SmartFox; }
        }
       
        /// <summary>
        /// Get a cached prop XMLNode by a path of the form: RoomKey.PropKey
        /// </summary>
        public XMLNode GetCachedProp(string path)
        {
            // Exactly two dot-separated parts are required: "Room.Door" works, while "Room" or
            // "A.B.C" logs an error and returns null.
            string[] pathArray = path.Split('.');

            if (pathArray.Length != 2)
            {
                Debug.LogError("Invalid Path: " + path);
                return null;
            }

            string roomKey = pathArray[0];
            string propKey = pathArray[1];

            // An uncached room returns null silently; a missing prop in a cached room is logged by
            // GetBaseProp.
            if (roomConfigs.ContainsKey(roomKey))
            {
                return roomConfigs[roomKey].GetBaseProp(propKey);
            }

            return null;
        }

        /// <summary>
        /// Gets all props
        /// </summary>
        /// <param name="includeOnlyTheseTypes">pass in types to include to filter props</param>
        public List<Prop> GetAllPropsInExplorableRoom(params string[] includeOnlyTheseTypes)
        {
            // Returns null rather than an empty list when the current room is not explorable; type
            // filtering is left to the room logic.
            if (!(Singleton<GameCore>.Instance.CurrentRoomObject is ExplorableRoomLogic))
            {
                return null;
            }
            var roomLogic = (Singleton<GameCore>.Instance.CurrentRoomObject as ExplorableRoomLogic);
            return roomLogic.GetAllProps(includeOnlyTheseTypes);
        }

        public void DebugResetRoom(string roomKey)
        {
            // Sends an empty room element as the user data for that room, replacing its
            // server-side user state; the local cache is not touched.
            UpdateRoomRemotely(new RoomUpdate
            {
                RoomKey = roomKey,
                UserDetailsXml = "<room key='" + roomKey + "'/>"
            });

            
        }
        /// <summary>
        /// The first call for a room creates its state, and later calls overwrite all three layers.
        /// IsLoaded is set last, after the quest layer is stored.
        /// </summary>
        public void CacheRoomConfig(string roomKey, XMLNode roomConfig, XMLNode userConfig, XMLNode questRoomConfig)
        {
            if (!roomConfigs.ContainsKey(roomKey))
            {
                roomConfigs[roomKey] = new RoomConfigState(roomKey);
            }

            roomConfigs[roomKey].RoomConfig = roomConfig;
            roomConfigs[roomKey].UserRoomConfig = userConfig;
            // This runs after the entry is guaranteed to exist, so CacheQuestRoomConfig's
            // missing-room branch cannot fire here.
            CacheQuestRoomConfig(roomKey, questRoomConfig);
            roomConfigs[roomKey].IsLoaded = true;
        }

        /// <summary>
        /// Can also be called on its own later to swap only the quest layer, but only for a room
        /// that CacheRoomConfig has already cached.
        /// </summary>
        public void CacheQuestRoomConfig(string roomKey, XMLNode questRoomConfig)
        {
            RoomConfigState roomConfig;
            if (!roomConfigs.TryGetValue(roomKey, out roomConfig))
            {
                Debug.LogError("[Prop] Can't cache quest room config, no room config already exists for " + roomKey);
                return;
            }

            roomConfigs[roomKey].QuestRoomConfig = questRoomConfig;
        }

        /// <summary>
        /// Expects a "RoomKey.PropKey" path; parts after the second are ignored.
        /// </summary>
        public void UpdateProp(string propPath, bool isActive)
        {
            string[] pathArray = propPath.Split('.');
            string roomKey = pathArray[0];
            string propKey = pathArray[1];

            bool handled = false;
            var roomLogic = Singleton<GameCore>.Instance.CurrentRoomObject as ExplorableRoomLogic;
            if (roomLogic != null)
            {
                // The room logic handles the prop only when its config key matches the path's
                // room; otherwise the prop is treated as belonging to another room.
                if (roomLogic.RoomConfigKey.Equals(roomKey))
                {
                    roomLogic.ChangePropActive(propKey, isActive);
                    handled = true;
                }
            }

            // In the current room, persistence is deferred until the prop can be found. For any
            // other room, the change is sent remotely and a PropChangeActive event fires.
            if (handled)
            {
                StartCoroutine(WaitForPropInitAndUpdate(roomLogic, propKey));
            }
            else
            {
                UpdatePropLocallyAndRemotely(new PropUpdate
                {
                    PropPath = propPath,
                    NewIsActive = isActive
                });
            }
        }

        /// <summary>
        /// Same routing as the bool overload, but it changes state and, outside the current room,
        /// raises PropChangeState; a null or empty path does nothing.
        /// </summary>
        public void UpdateProp(string propPath, string state)
        {
            if (string.IsNullOrEmpty(propPath))
            {
                return;
            }

            string[] pathArray = propPath.Split('.');
            string roomKey = pathArray[0];
            string propKey = pathArray[1];

            bool handled = false;
            var roomLogic = Singleton<GameCore>.Instance.CurrentRoomObject as ExplorableRoomLogic;
            if (roomLogic != null)
            {
                if (roomLogic.RoomConfigKey.Equals(roomKey))
                {
                    roomLogic.ChangePropState(propKey, state);
                    handled = true;
                }
            }

            if (handled)
            {
                StartCoroutine(WaitForPropInitAndUpdate(roomLogic, propKey));
            }
            else
            {
                UpdatePropLocallyAndRemotely(new PropUpdate
                {
                    PropPath = propPath,
                    NewState = state
                });
            }
        }

        /// <summary>
        /// Writes the state into the cached base or quest prop node, not into the user room config,
        /// and sends nothing to the server.
        /// </summary>
        public void UpdatePropInCache(Prop prop, string state)
        {
            string roomKey = prop.roomKey;

            if (!roomConfigs.ContainsKey(roomKey) || roomConfigs[roomKey] == null)
            {
                Debug.LogError("No room found: " + roomKey);
                return;
            }
            
            XMLNode uxml = roomConfigs[prop.roomKey].GetBaseProp(prop.propKey);
            if (uxml != null)
            {
                uxml.SetAttribute("state", state);
            }
        }

        /// <summary>
        /// Only props marked isUserSaved are persisted; the prop's user XML replaces its entry in
        /// the cached user config, and the whole config is sent.
        /// </summary>
        public void UpdateCachedProp(Prop prop)
        {
            if (prop == null || !prop.isUserSaved)
            {
                return;
            }

            UpdatePropInRoomLocallyAndRemotely(prop.roomKey, prop.ToUserXML());
        }

        /// <summary>
        /// The rule is stored under the current room's config key, whatever room it came from. A
        /// null ToUserXML result (for RuleLimitPropsInStateByType, before its first reset) sends
        /// nothing.
        /// </summary>
        public void UpdateRule(Rule rule)
        {
            if (rule == null)
            {
                return;
            }

            var roomLogic = Singleton<GameCore>.Instance.CurrentRoomObject as ExplorableRoomLogic;
            if (!roomLogic)
            {
                Debug.LogError("[PropManager] Can't update rule " + rule.key + " because not in an explorable room");
                return;
            }

            XMLNode uxml = rule.ToUserXML();
            if (uxml != null)
            {
                UpdateRuleInRoomLocallyAndRemotely(roomLogic.RoomConfigKey, uxml);
            }
        }
        #region do not touch these they break quest transactions
        /// <summary>
        /// Both factories build elements with callbacks that return true for every update; the
        /// remote update paths call Apply and queue the element only when Apply returns true.
        /// </summary>
        public UpdateUserPropElement CreateUpdatePropTransactionElement()
        {
            return new UpdateUserPropElement((PropUpdate update) => { return true; });
        }

        public UpdateUserRoomElement CreateUpdateRoomTransactionElement()
        {
            return new UpdateUserRoomElement(delegate (RoomUpdate update) { return true; });
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// A state change with a cached node updates that node's state. The node goes into the user
        /// config and is sent remotely only if its isUser attribute is true. With no cached node,
        /// the update is sent remotely as-is. An active change is always sent remotely. For
        /// example, a new state on a cached non-user prop changes only the cache but still raises
        /// PropChangeState.
        /// </summary>
        private void UpdatePropLocallyAndRemotely(PropUpdate update)
        {
            bool updateRemotely = false;
            bool sendStateUpdate = false;
            bool sendActiveUpdate = false;
            if (update.NewState != null)
            {
                XMLNode prop = GetCachedProp(update.PropPath);
                if (prop == null)
                {
                    updateRemotely = true;
                }
                else
                {
                    prop.SetAttribute("state", update.NewState);
                    if (prop.GetBoolean("isUser", false))
                    {
                        RoomConfigState unused;
                        // The roomKey attribute read here was stamped by GetBaseProp; the bool
                        // result is ignored, so a failed local write still goes remote.
                        UpdatePropInRoomLocally(prop.GetAttribute("roomKey"), prop, out unused);
                        updateRemotely = true;
                    }
                }
                sendStateUpdate = true;
            }
            if (update.NewIsActive.HasValue)
            {
                updateRemotely = true;
                sendActiveUpdate = true;
            }
            if (updateRemotely)
            {
                UpdatePropRemotely(update);
            }

            // Quest events fire after any transaction is queued, and they fire whether or not
            // anything went remote.
            if (sendStateUpdate)
            {
                QuestSystem.QuestEvent e = new QuestSystem.QuestEvent("PropChangeState", null);
                e.Path = update.PropPath;
                e.parameters["state"] = update.NewState;
                QuestSystem.QuestManager.Instance.ProcessEvent(e);
            }
            if (sendActiveUpdate)
            {
                QuestSystem.QuestEvent e = new QuestSystem.QuestEvent("PropChangeActive", null);
                e.Path = update.PropPath;
                e.parameters["isActive"] = update.NewIsActive;
                QuestSystem.QuestManager.Instance.ProcessEvent(e);
            }
        }

        /// <summary>
        /// If Apply rejects the update, nothing is queued.
        /// </summary>
        private void UpdatePropRemotely(PropUpdate update)
        {
            UpdateUserPropElement element = CreateUpdatePropTransactionElement();

            Debug.Log("Reaches here in update prop remotely");
            if (!element.Apply(update))
            {
                return;
            }

            // The element is added to the shared user transaction stack together with the current
            // SmartFox connection.
            Singleton<Requests.RequestManager>.Instance.UserTransactionStack.Add(smartFox, element);
        }

        /// <summary>
        /// The remote update carries the whole serialised user room config, not just the changed
        /// prop.
        /// </summary>
        private void UpdatePropInRoomLocallyAndRemotely(string roomKey, XMLNode propNode)
        {
            RoomConfigState roomConfig;
            if (!UpdatePropInRoomLocally(roomKey, propNode, out roomConfig))
            {
                return;
            }

            UpdateRoomRemotely(new RoomUpdate
            {
                RoomKey = roomConfig.RoomKey,
                UserDetailsXml = roomConfig.UserRoomConfig.ToString(),
            });
        }

        /// <summary>
        /// Removes any user prop node with the same key, then appends the new one, so each key
        /// appears at most once. Returns false with a null roomConfig for an empty key, a null node
        /// or an uncached room. UserRoomConfig must already be set by CacheRoomConfig.
        /// </summary>
        private bool UpdatePropInRoomLocally(string roomKey, XMLNode propNode, out RoomConfigState roomConfig)
        {
            roomConfig = null;
            if (string.IsNullOrEmpty(roomKey) || propNode == null)
            {
                return false;
            }

            if (!roomConfigs.TryGetValue(roomKey, out roomConfig))
            {
                return false;
            }

            var existingNode = roomConfig.UserRoomConfig
                                   .GetNodesOfType("prop")
                                   .Find(n => n.GetString("key").Equals(propNode.GetString("key")));

            if (existingNode != null)
            {
                roomConfig.UserRoomConfig.RemoveNode(existingNode);
            }

            roomConfig.UserRoomConfig.AddNode(propNode);

            return true;
        }

        /// <summary>
        /// Rule counterpart of UpdatePropInRoomLocallyAndRemotely: the local write must succeed,
        /// then the full user room config is sent.
        /// </summary>
        private void UpdateRuleInRoomLocallyAndRemotely(string roomKey, XMLNode ruleNode)
        {
            RoomConfigState roomConfig;
            if (!UpdateRuleInRoomLocally(roomKey, ruleNode, out roomConfig))
            {
                return;
            }

            UpdateRoomRemotely(new RoomUpdate
            {
                RoomKey = roomConfig.RoomKey,
                UserDetailsXml = roomConfig.UserRoomConfig.ToString(),
            });
        }

        /// <summary>
        /// Same replace-then-append rule as for props, but matching on "rule" nodes by key.
        /// </summary>
        private bool UpdateRuleInRoomLocally(string roomKey, XMLNode ruleNode, out RoomConfigState roomConfig)
        {
            roomConfig = null;
            if (string.IsNullOrEmpty(roomKey) || ruleNode == null)
            {
                return false;
            }

            if (!roomConfigs.TryGetValue(roomKey, out roomConfig))
            {
                return false;
            }

            var existingNode = roomConfig.UserRoomConfig
                .GetNodesOfType("rule")
                .Find(n => n.GetString("key").Equals(ruleNode.GetString("key")));

            if (existingNode != null)
            {
                roomConfig.UserRoomConfig.RemoveNode(existingNode);
            }

            roomConfig.UserRoomConfig.AddNode(ruleNode);

            return true;
        }

        /// <summary>
        /// Shared by the reset, prop and rule paths; a rejected Apply queues nothing.
        /// </summary>
        private void UpdateRoomRemotely(RoomUpdate update)
        {
            UpdateUserRoomElement element = CreateUpdateRoomTransactionElement();
            if (!element.Apply(update))
            {
                return;
            }

            Singleton<Requests.RequestManager>.Instance.UserTransactionStack.Add(smartFox, element);
        }

        /// <summary>
        /// Clears only room configs; dialogues and rules have their own clear methods.
        /// </summary>
        public void ClearCachedProps()
        {
            if (roomConfigs.Count > 0)
            {
                roomConfigs.Clear();
            }
        }

        /// <summary>
        /// Polls once per frame, because the room logic may not have created the prop yet when
        /// ChangePropActive or ChangePropState returns.
        /// </summary>
        IEnumerator WaitForPropInitAndUpdate(ExplorableRoomLogic roomLogic, string propKey)
        {
            Prop prop = null;
            
            // wait till it's init'ed to get update flags
            while ((prop = roomLogic.FindProp(propKey)) == null)
            {
                yield return null;
            }

            // UpdateCachedProp checks isUserSaved again, so this test only skips the call.
            if (prop.isUserSaved)
            {
                UpdateCachedProp(prop);
            }

            yield break;
        }

        /// <summary>
        /// Holds the three XML layers of one room: RoomConfig and QuestRoomConfig are searched for
        /// base props, and UserRoomConfig is what is edited and sent to the server.
        /// </summary>
        public class RoomConfigState
        {
            public string RoomKey;
            public bool IsLoaded;
            public XMLNode RoomConfig;
            public XMLNode QuestRoomConfig;
            public XMLNode UserRoomConfig;

            public RoomConfigState(string roomKey)
            {
                RoomKey = roomKey;
            }

            /// <summary>
            /// Searches RoomConfig first, then QuestRoomConfig, so a base prop shadows a quest prop
            /// with the same key. The found node is stamped with a roomKey attribute so later state
            /// updates can route it back to this room. A prop missing from both layers is logged
            /// and returns null.
            /// </summary>
            public XMLNode GetBaseProp(string propKey)
            {
                XMLNode node = null;
                if (RoomConfig != null)
                {
                    node = RoomConfig.GetNodesOfType("prop").Find(n =>
                        n.GetString("key").Equals(propKey));
                }

                if (node == null && QuestRoomConfig != null)
                {
                    node = QuestRoomConfig.GetNodesOfType("prop").Find(n =>
                        n.GetString("key").Equals(propKey));
                }

                if (node != null)
                {
                    node.SetAttribute("roomKey", RoomKey);
                }
                else
                {
                    Debug.LogError("[PropManager] Could not find prop " + propKey + " node in cached room config for " + RoomKey);
                }

                return node;
            }
        }

        #endregion

        #region Dialogue
        /// <summary>
        /// Graphs are stored under graph.name, so a second graph with the same name for a prop
        /// replaces the first.
        /// </summary>
        public void CacheDialogue(string propKey, ExecutionGraph graph)
        {
            if (!dialogues.ContainsKey(propKey))
            {
                dialogues[propKey] = new Dictionary<string, ExecutionGraph>();
            }

            dialogues[propKey][graph.name] = graph;
        }

        /// <summary>
        /// With no item key, only "Default" is tried. With an item key, the item's own graph is
        /// tried, then "Default_Item", and never "Default". For example, a prop with only "Default"
        /// asked for item "key" returns null.
        /// </summary>
        public ExecutionGraph GetDialogue(string propKey, string itemKey = "")
        {
            if (string.IsNullOrEmpty(propKey))
            {
                Debug.LogError("Need prop key to get dialogue");
                return null;
            }

            if (!dialogues.ContainsKey(propKey))
            {
                Debug.Log("No dialogue for " + propKey);
                return null;
            }

            ExecutionGraph graph;
            if (string.IsNullOrEmpty(itemKey)) // No item key used, use default
            {
                if (dialogues[propKey].TryGetValue("Default", out graph))
                {
                    return graph;
                }
            }
            else // Try to get item graph first, falling back to default if not found
            {
                if (dialogues[propKey].TryGetValue(itemKey, out graph))
                {
                    return graph;
                }

                if (dialogues[propKey].TryGetValue("Default_Item", out graph))
                {
                    return graph;
                }
            }

            return null;
        }

        public void ClearDialogue()
        {
            dialogues.Clear();
        }
        #endregion dialogue

        #region Rules
        /// <summary>
        /// Appends without removing duplicates; a null sequence is ignored.
        /// </summary>
        public void AddRules(IEnumerable<Rule> newRules)
        {
            if (newRules == null)
            {
                return;
            }

            rules.AddRange(newRules);
        }

        public void ClearRules()
        {
            rules.Clear();
        }

        /// <summary>
        /// Only props following LimitStateByType are offered to the rules, and each such rule
        /// filters by its own prop type.
        /// </summary>
        public void AddPropToRule(Prop prop)
        {
            var type = prop.ruleTypeToFollow;

            if (type == Rule.RuleType.LimitStateByType)
            {
                foreach (var rule in rules)
                {
                    if (rule is RuleLimitPropsInStateByType)
                    {
                        (rule as RuleLimitPropsInStateByType).TryAddPropToRule(prop);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first rule with the node's key receives the user data; an unknown key is
        /// ignored.
        /// </summary>
        public void UpdateRuleFromUserXml(XMLNode ruleNode)
        {
            var rule = rules.Find(r => r.key == ruleNode.GetString("key"));
            if(rule != null)
            {
                rule.FillWithUserXML(ruleNode);
            }
        }

        #endregion rules

        #region Debug
        /// <summary>
        /// Logs every active Prop that FindObjectsOfType finds in the loaded scenes. A missing
        /// state machine is shown as "stateMachineNull" and a missing current state as "null".
        /// </summary>
        public void DumpAllPropData()
        {
            Prop[] props = FindObjectsOfType<Prop>();
            var b = new StringBuilder("Dumping all prop states (" + props.Length + ")\n");
            foreach (Prop prop in props)
            {
                string state = prop.stateMachine == null ? "stateMachineNull" :
                                 prop.stateMachine.CurrentState == null ? "null" :
                                 prop.stateMachine.CurrentState.StateName;
                // Lines are written prop key first, then room key, which is the reverse of the
                // "RoomKey.PropKey" path form.
                b.AppendLine(prop.propKey + "." + prop.roomKey +
                             " pos=" + prop.transform.position +
                             " enabled=" + prop.enabled +
                             " state=" + state +
                             " active=" + prop.isActive);
            }
            Debug.Log(b);
        }
        
        #endregion debug
    }
}
