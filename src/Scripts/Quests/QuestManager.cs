/*
 * Keeps the local user's quest state in a Unity singleton component and fills and updates it
 * through SmartFox server extension requests. Init resets the readiness flags and requests the
 * user's quests and the NPC definitions, then requests the quest globals one second later. Each
 * response handler removes its own listener and sets one flag, so Ready turns true only after
 * quests, user variables and globals have all arrived. Dialogue lookups choose an execution graph
 * for an NPC from the main quest, active sidequests, a cached next character quest or the NPC's
 * own dialogues. Starting a quest fetches it, applies a start transaction, loads props, then adds
 * it to the quest lists, while sidequest offers are polled by coroutines until the room and UI
 * allow them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Transition;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using SimpleJSON;
using RSG;
using StringExt = Expansions.Serialization.StringExtensions;
using EnhancedFramework.Logger;
using BeldaRel;
using Requests;
using QuestExtensions;
using Xml;
using System.Linq;

namespace QuestSystem {
	/// <summary>
	/// An empty menu path keeps the component out of the Add Component menu; the instance is found
	/// or created through Instance instead.
	/// </summary>
	[AddComponentMenu("")]
	public class QuestManager : MonoBehaviour {
		/// <summary>
		/// Read through GameCore on every access, so requests always go to whichever client
		/// GameCore currently holds.
		/// </summary>
		private Sfs2X.SmartFox smartFox {
			get {
				return GameCore.Instance.SmartFox;
			}
		}
		/// <summary>
		/// Stores or overwrites the graph under its key in allActiveDialogues; GetDialogueByKey is
		/// the matching lookup.
		/// </summary>
		public void CacheDialogue(string graphKey, ExecutionGraph graph) {
			allActiveDialogues[graphKey] = graph;
		}

		private ExecutionGraph activeGraph;

		/// <summary>
		/// The backing dictionary is replaced wholesale when the globals response arrives, so
		/// references taken earlier stop seeing updates.
		/// </summary>
		public Dictionary<string, string> userQuestGlobals {
			get { return mUserQuestGlobals; }
			set { mUserQuestGlobals = value; }
		}

		/// <summary>
		/// Returns null and logs an error until the globals response has been handled, and also
		/// returns null when no main quest was recorded; the setter goes through UpdateGlobal, so a
		/// change is also pushed to the server.
		/// </summary>
		public string PreviousMainQuestKey {
			get {
				if (!globalsInitialised) {
					Debug.LogError("[QUEST] Can't get previous main quest key, globals uninitialised");
					return null;
				}

				string key;
				userQuestGlobals.TryGetValue(LastMainQuestGlobalKey, out key);
				return key;
			}
			set { UpdateGlobal(LastMainQuestGlobalKey, value); }
		}

		/// <summary>
		/// Set during initialisation from the recorded key only when the next-main-quest step
		/// reports that no quest was started.
		/// </summary>
		public Quest PreviousMainQuest { get; set; }

		/// <summary>
		/// Together with lastSQOfferNpc, throttles repeat character quest offers from the same NPC
		/// in GetNpcDialogue.
		/// </summary>
		private float lastSQOfferTime;

		/// <summary>
		/// IsSideQuestSlotAvailable is true only while fewer than this many side quests are active.
		/// </summary>
		private const int MaxSidequests = 3;
		/// <summary>
		/// A scheduled offer first waits a random time between these two bounds, in seconds, before
		/// it starts polling.
		/// </summary>
		private const float MinSidequestPollTime = 60.0f;
		private const float MaxSidequestPollTime = 90.0f;
		/// <summary>
		/// Key inside userQuestGlobals under which the last main quest key is stored.
		/// </summary>
		private const string LastMainQuestGlobalKey = "LastMainQuest";
		/// <summary>
		/// Used as the response field name, as the XML root element name and as the user variable
		/// name when globals are saved.
		/// </summary>
		private const string UserQuestGlobalsUserVarKey = "globals";

		/// <summary>
		/// Set by the quests response, the first user variable update and the globals response
		/// respectively; Init clears all three.
		/// </summary>
		private bool questsInitialised;
		private bool varsInitialised;
		private bool globalsInitialised;

		/// <summary>
		/// Certain game features are only available to subscribed users. Some content,
		/// such as quests, is usually set by the server. But on developer machines we
		/// want to override this to say we're in any episode we want.
		/// </summary>
		public bool UseInEpisodeOverride;
		/// <summary>
		/// Only consulted in the editor and only while UseInEpisodeOverride is set.
		/// </summary>
		public EpisodeCode InEpisodeOverride;

		/// <summary>
		/// Room loading only needs user variables and globals, so it can begin before the quest
		/// list and its checks are ready.
		/// </summary>
		public bool ReadyForRoomLoad { get { return varsInitialised && globalsInitialised; } }
		public bool Ready { get { return questsInitialised && varsInitialised && globalsInitialised; } }

		// Info on current/next episodes the user is on - isn't the same as the one the user's registered episode
		public Episode CurrentEpisode { get; private set; }
		/// <summary>
		/// Parsed from the "nextEpisode" user variable each time it changes; read when an
		/// end-episode quest decides which episode UI to show.
		/// </summary>
		public Episode NextEpisode { get; private set; }

		/// <summary>
		/// Subscribes as soon as the component exists, which includes the moment Instance adds it
		/// to a new GameObject.
		/// </summary>
		private void Awake() {
			GameCore.Instance.OnLocalUserVariableUpdate += HandleLocalUserVariableUpdate;
		}
		/// <summary>
		/// Checks IsCreated first so GameCore.Instance is only read while GameCore still exists.
		/// </summary>
		private void OnDestroy() {
			if (GameCore.IsCreated) {
				GameCore.Instance.OnLocalUserVariableUpdate -= HandleLocalUserVariableUpdate;
			}
		}
		/// <summary>
		/// Reparses only the episode variables named in the change list; any update at all, even
		/// one naming neither variable, marks user variables as initialised.
		/// </summary>
		private void HandleLocalUserVariableUpdate(User user, ArrayList changedVars) {
			if (changedVars.Contains("episode")) {
				CurrentEpisode = Episode.FromSFSObject(GameCore.Instance.LocalUser.GetVariable("episode").GetSFSObjectValue());
			}
			if (changedVars.Contains("nextEpisode")) {
				NextEpisode = Episode.FromSFSObject(GameCore.Instance.LocalUser.GetVariable("nextEpisode").GetSFSObjectValue());
			}

			if (!varsInitialised)  {
				varsInitialised = true;
			}

		}

		/// <summary>
		/// Resets readiness and cancels every running coroutine, including pending sidequest offers
		/// and quest starts, before sending fresh requests.
		/// </summary>
		public void Init() {
			questsInitialised = false;
			varsInitialised = false;
			globalsInitialised = false;
			WaitingForMainQuest = false;
			isCharacterSidequestOfferScheduled = false;
			StopAllCoroutines();

			ISFSObject parameters = new SFSObject();
			parameters.PutUtfString("USER_NAME", smartFox.MySelf.Name);
			// The listener is added before Send so the response cannot arrive while no handler is
			// registered.
			smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserQuestsExtensionResponse);
			smartFox.Send(new ExtensionRequest("GET_USER_QUESTS", parameters));
			// Drops cached next character quests so they are fetched again for the reloaded user.
			nextCharacterQuests.Clear();

			LoadNpcDefinitions();

			// Called by name after one second; until its response arrives, PreviousMainQuestKey
			// returns null and Ready stays false.
			Invoke("LoadUserQuestGlobals", 1.0f);

			lastSQOfferNpc = "";
			lastSQOfferTime = 0.0f;

			if (Quickstart_UnlockAllEpisodes) {
				CommandManager.Instance.Quickstarter_UnlockEpisode("SUB");
			}
		}

		/// <summary>
		/// Quest lifecycle callback types; each field below is null-checked before it is invoked.
		/// </summary>
		public delegate void OnQuestStarted(Quest quest);
		public delegate void OnQuestDropped(Quest quest);
		public delegate void OnQuestHandin(Quest quest);
		public delegate void OnQuestTaskStarted(Quest quest, QuestTask task);
		public delegate void OnQuestTaskCompleted(Quest quest, QuestTask task);

		public OnQuestStarted onQuestStart;
		public OnQuestDropped onQuestDrop;
		public OnQuestHandin onQuestHandin;
		public OnQuestTaskStarted onQuestTaskStart;
		public OnQuestTaskCompleted onQuestTaskComplete;

		private const string GET_NEXT_CHARACTER_QUEST = "GET_NEXT_CHARACTER_QUEST";
		/// <summary>
		/// Every extension response reaches this handler while it is registered, so it ignores any
		/// command other than GET_USER_QUESTS and removes itself on the first match, whether or not
		/// the result is OK.
		/// </summary>
		private void OnGetUserQuestsExtensionResponse(BaseEvent evt) {
			string cmd = (string)evt.Params["cmd"];
			SFSObject sfsObj = (SFSObject)evt.Params["params"];

			if (cmd == "GET_USER_QUESTS") {
				smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserQuestsExtensionResponse);

				if (sfsObj.GetUtfString("RESULT_CODE") == "OK") {

					// The type test also rejects a missing array, leaving the previous quest lists
					// in place.
					if (sfsObj.GetSFSArray("QUESTS") is SFSArray) {
						SFSArray quests = (SFSArray)sfsObj.GetSFSArray("QUESTS");

						// Both lists are rebuilt from scratch; handed-in quests go only into
						// allQuests, so activeQuests holds just the unfinished ones.
						activeQuests = new List<Quest>();
						allQuests = new List<Quest>();
						foreach (SFSObject questObj in quests) {
							Quest q = new Quest();

							// Definition data is read first, then the user's progress is layered
							// onto the same object.
							q.FromDefinitionSFSObject(questObj);
							q.FromUserSFSObject(questObj);

							if (!q.IsHandedIn) {
								activeQuests.Add(q);
							}

							// Each room entry adds its key and uniqueness flag to the quest's room
							// list.
							if (questObj.GetSFSArray("ROOMS") is SFSArray) {
								SFSArray questRooms = (SFSArray)questObj.GetSFSArray("ROOMS");
								if (questRooms != null) {
									foreach (SFSObject room in questRooms) {
										QuestRoomData qrd = new QuestRoomData();
										qrd.RoomKey = room.GetUtfString("KEY");
										qrd.IsUnique = room.GetBool("ISUNIQUE");
										q.questRooms.Add(qrd);
									}
								}

							}
							allQuests.Add(q);

						}
					}

					// Runs once the main quest step ends; questsInitialised is set right after the
					// quest check coroutine starts, not after it finishes.
					System.Action<bool> findPreviousQuestCompleteCallback = (bool questFound) => {
						// If we can't find previous main quest already do in the allquests list
						// check if it can be found on the user's completed quests
						if (!questFound) {
							PreviousMainQuest = GetQuest(PreviousMainQuestKey);
						}

						// Not consulting XP here as it's an initialization step
						CheckQuestsAsync(null);
						questsInitialised = true;
					};

					// A user with no active main quest is sent to the next one, unless
					// quickstarting keeps the current state.
					bool isGoingToNextMainQuest = MainQuest == null;

					// Quickstarted users don't have any active quests, but must go to the next main quest with the debug root
					if (GameCore.Instance.isQuickstarting) {
						isGoingToNextMainQuest = false;
					}

					// no main quest, give it
					if (isGoingToNextMainQuest) {
						// If a main quest request is already pending, GoToNextMainQuest returns
						// without calling this callback, so questsInitialised stays false.
						Instance.GoToNextMainQuest(findPreviousQuestCompleteCallback);
					} else {
						// Passing true skips the lookup of PreviousMainQuest by its stored key.
						findPreviousQuestCompleteCallback(true);
					}
				} else {
					// questsInitialised stays false here, so Ready never turns true for this load.
					Debug.LogError("Failed to load while getting user quests");
				}
			}
		}
		/// <summary>
		/// Response is handled by OnGetNpcDefinitionsExtensionResponse, which removes the listener
		/// again.
		/// </summary>
		private void LoadNpcDefinitions() {
			ISFSObject parameters = new SFSObject();
			parameters.PutUtfString("USER_NAME", smartFox.MySelf.Name);
			smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetNpcDefinitionsExtensionResponse);
			smartFox.Send(new ExtensionRequest("GET_NPC_DEFINITIONS", parameters));

			Debug.Log("Sent GET_NPC_DEFINITIONS request");
		}

		/// <summary>
		/// Each NPC arrives as an XML string; its "details" node is stored under the NPC key even
		/// when null, and every "beldarel" node beneath it becomes a graph keyed by its name
		/// attribute. Dictionary.Add throws if two dialogues share a name. An NPC with no dialogues
		/// still gets an empty entry in npcDialogue.
		/// </summary>
		private void OnGetNpcDefinitionsExtensionResponse(BaseEvent evt) {

			string cmd = (string)evt.Params["cmd"];
			SFSObject sfsObj = (SFSObject)evt.Params["params"];

			if (cmd == "GET_NPC_DEFINITIONS") {
				smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetNpcDefinitionsExtensionResponse);

				if (sfsObj.GetUtfString("RESULT_CODE") == "OK") {

					string[] npcDataObjs = sfsObj.GetUtfStringArray("NPCS");
					if (npcDataObjs != null) {
						for (int c = 0; c < npcDataObjs.Length; c++) {
							XMLNode npcXmlNode = npcDataObjs[c].convert();

							Dictionary<string, BeldaRel.ExecutionGraph> questionDialogues = new Dictionary<string, ExecutionGraph>();

							XMLNode details = npcXmlNode.GetFirstNodeOfType("details");
							NPCDetails[npcXmlNode.GetString("key")] = details;


							if (details != null) {
								List<XMLNode> dialogueNodes = details.GetNodesOfType("beldarel");
								for (int d = 0; d < dialogueNodes.Count; d++) {
									ExecutionGraph graph = new ExecutionGraph();
									graph.FromXML(dialogueNodes[d]);
									questionDialogues.Add(dialogueNodes[d].GetString("name"), graph);
								}
							}

							npcDialogue[npcXmlNode.GetString("key")] = questionDialogues;
						}
						// A missing NPCS array falls through silently, storing nothing and logging
						// nothing.
						return;
					}

				} else {
					Debug.Log("ERROR: Npcs failed to load");
				}
			}
		}

		/// <summary>
		/// Return true if the user is on the episode corresponding to the EpisodeCode
		/// Also applies to sub-episodes
		/// </summary>
		public bool IsInEpisode(EpisodeCode episode) {
			// Checks run in order: editor override, then EpisodeCode.None always counts as in,
			// then ownership, then the current episode. For example, an owned episode with
			// CurrentEpisode.Code still None returns true, while the same episode with a different
			// current code returns false.
			if (Utils.IsEditor && UseInEpisodeOverride) {
				return episode == InEpisodeOverride;
			}

			if (episode == EpisodeCode.None) {
				return true;
			}
			// Not subscribed.
			if (!PermissionManager.Instance.HasEpisode(episode)) {
				return false;
			}
			// No current[next] episode. Hold off on assuming the player is in any episode until the data arrives.
			Episode currentEpisode = CurrentEpisode;

			// No current episode yet counts as being in any owned episode.
			if (currentEpisode.Code == EpisodeCode.None) {
				return true;
			}
			
			// Is in it.
				return (currentEpisode.Code == episode);
		}

		// Call when the user has completed the current episodes dungeon
		public void EndEpisode(EpisodeCode code, System.Action<bool> onComplete) {
			// Runs as a coroutine because the transaction element reports back through a callback.
			StartCoroutine(EndEpisodeCoroutine(code, onComplete));
		}

		/// <summary>
		/// Fails straight away through onComplete(false) when the user is not on the given episode;
		/// otherwise it waits frame by frame until the element's callback clears isBusy, queues the
		/// element on the user transaction stack and reports true.
		/// </summary>
		private IEnumerator EndEpisodeCoroutine(EpisodeCode code, System.Action<bool> onComplete) {
			Episode currEpisode = CurrentEpisode;
			if (currEpisode.Code != code) {
				Debug.LogError("Could not end episode " + code + ", currently on " + currEpisode.Code);
				if (onComplete != null) {
					onComplete(false);
				}
				yield break;
			}

			bool isBusy = true;
			var element = new EndUserEpisodeElement(ep => {
				currEpisode = ep;
				isBusy = false;
				return true;
			});

			element.Apply(currEpisode);
			while (isBusy) {
				yield return null;
			}
            
			Requests.RequestManager.Instance.UserTransactionStack.Add(smartFox, element);
			if (onComplete != null) {
				onComplete(true);
			}
		}
		/// <summary>
		/// Called through Invoke from Init; the response is handled by
		/// OnGetUserQuestGlobalsExtensionResponse.
		/// </summary>
		private void LoadUserQuestGlobals() {
			ISFSObject parameters = new SFSObject();

			Debug.Log("getting quest globals");
			parameters.PutUtfString("USER_NAME", smartFox.MySelf.Name);
			smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserQuestGlobalsExtensionResponse);
			smartFox.Send(new ExtensionRequest("GET_USER_QUEST_GLOBALS", parameters));

			Debug.Log("Sent GET_USER_QUEST_GLOBALS request");
		}

		/// <summary>
		/// The globals field is XML with one "var" element per entry, holding a "key" attribute and
		/// a "value" text child. On OK the dictionary is replaced, empty if the field is missing,
		/// and globals count as initialised; on failure the flag stays false.
		/// </summary>
		private void OnGetUserQuestGlobalsExtensionResponse(BaseEvent evt) {
			string cmd = (string)evt.Params["cmd"];
			SFSObject sfsObj = (SFSObject)evt.Params["params"];

			if (cmd == "GET_USER_QUEST_GLOBALS") {
				Debug.Log("User globals received");
				smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserQuestGlobalsExtensionResponse);

				if (sfsObj.GetUtfString("RESULT_CODE") == "OK") {
					userQuestGlobals = new Dictionary<string, string>();

					string globalsString = sfsObj.GetUtfString(UserQuestGlobalsUserVarKey);
					if (globalsString != null) {
						XMLNode document = globalsString.convert();

						List<XMLNode> nodes = document.GetNodesOfType("var");
						foreach (XMLNode globalNode in nodes) {
							userQuestGlobals[globalNode.GetString("key")] = globalNode.GetTextNode("value");
						}
					}
					globalsInitialised = true;
					return;
				}

				Debug.LogError("User quest globals failed to load");
			}
		}

		/// <summary>
		/// Writes only the changed pairs, but always sends the full serialised set afterwards, even
		/// when nothing changed.
		/// </summary>
		public void UpdateGlobal(Dictionary<string, string> newValues) {
			foreach (var kvp in newValues) {
				string oldValue;
				if (userQuestGlobals.TryGetValue(kvp.Key, out oldValue) && oldValue == kvp.Value) {
					continue;
				}

				userQuestGlobals[kvp.Key] = kvp.Value;
			}
			GameCore.Instance.SendUserVariableUpdate(UserQuestGlobalsUserVarKey, GlobalsToXML().ToString(), VariableType.STRING);
		}

		/// <summary>
		/// Unlike the dictionary overload, returns before sending anything when the value is
		/// unchanged; e.g. setting "LastMainQuest" to the value it already holds makes no server
		/// call.
		/// </summary>
		public void UpdateGlobal(string name, string newValue) {
			string oldValue;
			if (userQuestGlobals.TryGetValue(name, out oldValue) && oldValue == newValue) {
				return;
			}
			userQuestGlobals[name] = newValue;

			GameCore.Instance.SendUserVariableUpdate(UserQuestGlobalsUserVarKey, GlobalsToXML().ToString(), VariableType.STRING);
		}

		/// <summary>
		/// Returns null when the name has no entry.
		/// </summary>
		public string GetGlobal(string name) {
			string value;
			userQuestGlobals.TryGetValue(name, out value);
			return value;
		}

		/// <summary>
		/// Produces the same shape that the globals response handler parses, so a value saved here
		/// reads back under the same key.
		/// </summary>
		private XMLNode GlobalsToXML() {
			XMLNode root = new XMLNode(UserQuestGlobalsUserVarKey);
			foreach (var kvp in userQuestGlobals) {
				XMLNode node = new XMLNode("var");
				node.SetAttribute("key", kvp.Key);
				node.AddTextNode("value", kvp.Value);
				root.AddNode(node);
			}
			return root;
		}

		/// <summary>
		/// Picks what an NPC says in priority order: a character quest offer, then the single
		/// matching quest dialogue, then a choice menu when several quests have one, then the NPC's
		/// "Default" graph, and finally an inline greeting graph.
		/// </summary>
		public ExecutionGraph GetNpcDialogue(string npcName) {

			Dictionary<Quest, ExecutionGraph> UsableQuestDialogues = new Dictionary<Quest, ExecutionGraph>();

			bool hasNPCTaskDialogue = false;

			// True when this NPC already gave one of the active side quests; that blocks a second
			// offer and skips prefetching.
			bool questGiven = activeQuests.Exists(q => q.GiverKey == npcName && q.QuestType == QuestType.SIDE);

			// collect all main quest dialogues
			if (HasMainQuest) {
				Quest q = Instance.MainQuest;
				ExecutionGraph beldarel = q.FindNPCDialogue(npcName);
				if (beldarel != null) {
					UsableQuestDialogues.Add(q, beldarel);
				}
				// A main quest task that involves this NPC also blocks character quest offers.
				hasNPCTaskDialogue = q.HasNpcTaskDialogue(npcName);

			} 

			// collect all viable sidequest dialogues
			Debug.Log("Getting NPC Dialogue - determining whether to show sidequest info: " + GameCore.Instance.CurrentRoomObject.SupressSideQuests);
			// Rooms that suppress side quests hide sidequest dialogues but still allow main quest
			// dialogue.
			if (!GameCore.Instance.CurrentRoomObject.SupressSideQuests) {
				foreach (Quest sq in FindActiveSidequests()) {
					ExecutionGraph beldarel = sq.FindNPCDialogue(npcName);
					// Sidequest graphs are only used if they still have an input node to offer.
					if (beldarel != null && beldarel.NextInputNode(true) != null) {
						UsableQuestDialogues.Add(sq, beldarel);
					}
				}
			}

			// If we don't have a character quest ready to serve, request one
			if (!questGiven && GetNextCharacterQuest(npcName) == null) {
				PrecacheNextCharacterQuest(npcName);
			}

			// Attempt to get a side-quest
			ExecutionGraph giveCharacterQuest = null;
			if (!hasNPCTaskDialogue && !questGiven && IsSideQuestSlotAvailable) {
				// Same NPC is re-offered only after 20 seconds: offered at 90, asked again at 100
				// gives 10 and is skipped, at 115 gives 25 and is allowed. A different NPC is
				// never throttled.
				if (npcName != lastSQOfferNpc || Time.time - lastSQOfferTime > 20) {
					giveCharacterQuest = GetGiveCharacterQuestDialogue(npcName);
					if (giveCharacterQuest != null) {
						lastSQOfferNpc = npcName;
						lastSQOfferTime = Time.time;
						return giveCharacterQuest;
					}
				}
			}

			// Use the generated dialogue
			switch (UsableQuestDialogues.Count) {
				// No quest dialogue applies, so the NPC's own "Default" graph is used when
				// present; the loop only logs the available names.
				case 0: {
						if (npcDialogue.ContainsKey(npcName)) {
							Debug.Log("Default Dialog found [" + npcName + "] with [" + npcDialogue[npcName].Count  + "] dialogs");
							foreach (string key in npcDialogue[npcName].Keys) {
								Debug.Log("  [" + key + "]");
							}
						}

						if (npcDialogue.ContainsKey(npcName) && npcDialogue[npcName].ContainsKey("Default")) {
							giveCharacterQuest = npcDialogue[npcName]["Default"];
						}
					}
					break;
				// Exactly one quest dialogue is returned unchanged.
				case 1: {
						//return single dialogue
						giveCharacterQuest = UsableQuestDialogues.Values.First<ExecutionGraph>();
						break;
					}
				// Builds a new graph: a conversation node with one choice per quest, labelled by
				// QuestionText or the quest name, and for choice i an EnterGraph node with id i+1
				// that runs that quest's graph. With two quests, links go 0 to 1 and 1 to 2. Both
				// loops walk the same unmodified dictionary, so choices and nodes line up.
				default: {
						//return multiple dialogues
						List<string> choices = new List<string>();
						List<string> choicesKeys = new List<string>();

						foreach (KeyValuePair<Quest, ExecutionGraph> kvp in UsableQuestDialogues) {

							string choiceString = kvp.Key.name;
							if (!string.IsNullOrEmpty(kvp.Key.QuestionText)) {
								choiceString = kvp.Key.QuestionText;
							}

							choices.Add(choiceString);
							choicesKeys.Add(choiceString);
						}
						giveCharacterQuest = new ExecutionGraph();
					
						string returnText = "";
						// The menu prompt comes from the NPC's "MultiDialogue" text, with a fixed
						// line when that is empty or the details are null.
						XMLNode details = NPCDetails[npcName];
						if (details != null) {
							returnText = details.GetTextNode("MultiDialogue");
						}
						if (string.IsNullOrEmpty(returnText)) {
							returnText = "Hey, what do you want to talk about?";
						}
					
						ConversationNode conversationNode = new ConversationNode(returnText, choices, choicesKeys, "");
						giveCharacterQuest.AddNode(conversationNode);
						int choiceId = 0;
						
						//create one command node for each quest choice
						foreach (KeyValuePair<Quest, ExecutionGraph> kvp in UsableQuestDialogues) {
							int commandChoiceId = choiceId + 1;
						
							var nextCommandNode = new EnterGraphNode();
							nextCommandNode.Init(commandChoiceId, ExecutionNode.Type.EnterGraph);
							nextCommandNode.Graph = kvp.Value;
							giveCharacterQuest.AddNode(nextCommandNode);
							conversationNode.outputs.Add(new ExecutionNode.NodeLink(choiceId, commandChoiceId));
						
							choiceId++;
						}

					}
					break;
			}

			// Error!
			if (giveCharacterQuest == null) {
				var xml =
					@"<exg name='example1' >
				  <node id='0' type='Dialogue'>
					<text>Hello!</text>  
				   	<choice nodeId='1'>Hi!</choice>
				  </node> 
				  <node id='1' type='End'>
				  </node> 
				</exg>".convert();
				giveCharacterQuest = new ExecutionGraph();
				giveCharacterQuest.FromXML(xml);
			}
		
			return giveCharacterQuest;
		}
		/// <summary>
		/// Offers only a quest already cached for this NPC whose prerequisite conditions pass. The
		/// prompt prefers GiverText, then InitialText, then a fixed line, and the dialogue key is
		/// the graph key of the quest's own dialogue with this NPC, or empty.
		/// </summary>
		private ExecutionGraph GetGiveCharacterQuestDialogue(string npcName) {
			// Try get from PreCacheNextCharacterQuest
			Quest cachedQuest = GetNextCharacterQuest(npcName);
			if (cachedQuest == null) {
				return null;
			}

			if (!ConditionManager.Instance.CheckConditions(cachedQuest.PrerequisiteConditions)) {
				// If the go to prereqs fail, return null cos we don't want to offer the quest
				return null;
			}

			string helpText;
			if (!string.IsNullOrEmpty(cachedQuest.GiverText)) {
				helpText = cachedQuest.GiverText;
			} else if (!string.IsNullOrEmpty(cachedQuest.InitialText)) {
				helpText = cachedQuest.InitialText;
			} else {
				Debug.LogWarning("[Quest] Using default giver text for character quest dialog for npc " + npcName);
				helpText = "Can you please help me?";
			}

			ExecutionGraph tasksDialogue = cachedQuest.FindNPCDialogue(npcName);
			var beldarel = CreateGiveQuestDialogue(npcName, helpText, cachedQuest.key, tasksDialogue != null ? tasksDialogue.graphKey : "");

			return beldarel;

		}

		/// <summary>
		/// Builds an offer graph: start, prompt with accept and decline choices, then on accept a
		/// thank-you, a StartQuest command and a BeginDialogType command with the NPC key, dialogue
		/// key and "True"; on decline a short reply. helpText is placed into the XML as is.
		/// </summary>
		private ExecutionGraph CreateGiveQuestDialogue(string npcKey, string helpText, string questKey, string dialogueKey ) {
			if (string.IsNullOrEmpty(helpText)) {
				Debug.LogWarning("[QUEST] Quest " + questKey + " has no giver dialog in Articy, using the default line");
				helpText = "I need some help. Are you able to lend me a hand?";
			}

			var xml = String.Format(@"<beldarel name='Character quest'>
                <node id='0' type='Start'>
                    <out nodeId='2'/>
                </node>
                <node id='2' type='Dialogue'>
                    <out nodeId='3'/>
                    <out nodeId='4'/>
                    <choice>I can help</choice>
                    <choice>Not right now</choice>
                    <choiceText>Sure, I'll help!</choiceText>
                    <choiceText>Sorry, I'm busy right now.</choiceText>
                    <text>" + helpText + @"</text>
                </node>
                <node id='3' type='Dialogue'>
                    <out nodeId='5'/>
                    <text>Thank you.</text>
                </node>
                <node id='5' type='Command'>
                        <out nodeId='6'/>
                    <commands>StartQuest(" + questKey + @")</commands>
                </node>
                <node id='4' type='Dialogue'>
                    <text>Ok.</text>
                </node>
                <node id='6' type='Command'>
                    <commands>BeginDialogType(""" + npcKey + "\",\"" + dialogueKey + "\"," + true.ToString() + @")</commands>
                </node>
            </beldarel>");

			var beldarel = new ExecutionGraph();
			// The XML string is parsed into nodes and loaded into a fresh graph, so each call
			// returns a separate object.
			beldarel.FromXML(xml.convert());
			return beldarel;
		}				
		/// <summary>
		/// Order: main quest item dialogue, then sidequests unless the room suppresses them, then
		/// the NPC's dialogue named after the item, then its "Default_Item" dialogue; null when
		/// none match.
		/// </summary>
		public ExecutionGraph GetNpcItemDialogue(string npcName, string itemKey) {
			// find first matching main quest dialogue
			if (HasMainQuest) {
				ExecutionGraph graph = Instance.MainQuest.FindNPCItemDialogue(npcName, itemKey);
				if (graph != null) {
					return graph;
				}
			}
			if (!GameCore.Instance.CurrentRoomObject.SupressSideQuests) {
				// find first matching sidequest dialogue
				foreach (Quest q in FindActiveSidequests()) {
					ExecutionGraph graph = q.FindNPCItemDialogue(npcName, itemKey);
					if (graph != null) {
						return graph;
					}
				}
			}


			// get default item dialogue
			if (npcDialogue.ContainsKey(npcName)) {
				if (npcDialogue[npcName].ContainsKey(itemKey)) {
					return npcDialogue[npcName][itemKey];
				}
				if (npcDialogue[npcName].ContainsKey("Default_Item")) {
					return npcDialogue[npcName]["Default_Item"];
				}
			}

			return null;
		}
		/// <summary>
		/// Logs an error and returns null for keys never cached through CacheDialogue.
		/// </summary>
		public ExecutionGraph GetDialogueByKey(string dialogueKey) {
			if (allActiveDialogues.ContainsKey(dialogueKey)) {
				return allActiveDialogues[dialogueKey];
			} else {
				Debug.LogError("Cannot find dialogue [" + dialogueKey + "]");
			}
			return null;
		}

		public void EndGraph() {
			activeGraph = null;
		}

		/// <summary>
		/// Loads the next character sidequest for the give NPC key.
		/// Once loaded it can be retrieved with GetNextCharacterQuest
		/// </summary>
		/// <param name="npcKey">NPC key</param>
		public void PrecacheNextCharacterQuest(string npcKey, bool force = false) {
			// Skips the request when a quest is already cached, unless force is set. The server
			// echoes GIVER, so concurrent requests for different NPCs each keep their own listener
			// until their own reply arrives. A server error stores nothing.
			if (force || GetNextCharacterQuest(npcKey) == null) {
				SFSObject parameters = new SFSObject();
				parameters.PutUtfString("GIVER", npcKey);
				// Declared first so the lambda can refer to itself when it removes its own
				// registration.
				EventListenerDelegate listener = null;
				listener = (evt) => {
					if (evt.Params["cmd"] as string != GET_NEXT_CHARACTER_QUEST) {
						return;
					}

					var callParams = evt.Params["params"] as SFSObject;

					// Ensure this is the response ("giver" response field is a client-added line)
					string id = callParams.GetUtfString("GIVER");
					if (id != npcKey) {
						return;
					}

					smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, listener);

					// Parse response
					if (callParams.GetUtfString("RESULT_CODE") != "OK") {
						string errorMessage = callParams.GetUtfString("RESULT_MESSAGE");
						Debug.LogError("[Quest] Failed to get next character quest for " + id + ". Server error: " + errorMessage);
						return;
					}

					ISFSObject questSFSObject = callParams.GetSFSObject("QUEST");
					if (questSFSObject != null) {
						var nextQuest = new Quest();
						nextQuest.FromDefinitionSFSObject(questSFSObject);
						StoreNextCharacterQuest(id, nextQuest);
					}
				};
				smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, listener);
				smartFox.Send(new ExtensionRequest(GET_NEXT_CHARACTER_QUEST, parameters));
			}
		}

		/// <summary>
		/// Ignores a null quest or a blank key; an existing entry for the NPC is overwritten with a
		/// warning.
		/// </summary>
		private void StoreNextCharacterQuest(string npcKey, Quest quest) {
			if (quest == null) {
				return;
			}

			if (string.IsNullOrEmpty(npcKey)) {
				Debug.LogError("[Quest] Can't store character quest with null/empty npc key");
				return;
			}

			Quest replacedQuest;
			nextCharacterQuests.TryGetValue(npcKey, out replacedQuest);
			if (replacedQuest != null) {
				Debug.LogWarning("[Quest] Overwriting next character quest " + replacedQuest.QuestKey + " for NPC " + npcKey);
			}

			nextCharacterQuests[npcKey] = quest;
			Debug.Log("[Quest] Stored next character quest " + quest.QuestKey + " for NPC " + npcKey);
		}

		/// <summary>
		/// With questKeyToClear set, the entry is removed only if it holds that quest: cached "Q2"
		/// and clear "Q1" leaves it; clear "Q2" or no key removes it.
		/// </summary>
		public void ClearNextCharacterQuest(string npcKey, string questKeyToClear = null) {
			Quest removedQuest;
			nextCharacterQuests.TryGetValue(npcKey, out removedQuest);

			// Leave quest in place if questKeyToClear is set and that doesn't equal the current quest
			if (!string.IsNullOrEmpty(questKeyToClear) && removedQuest != null && questKeyToClear != removedQuest.QuestKey) {
				return;
			}

			nextCharacterQuests.Remove(npcKey);

			if (removedQuest != null) {
				Debug.Log("[Quest] Cleared next character quest " + removedQuest.QuestKey + " for NPC " + npcKey);
			} else {
				Debug.Log("[Quest] Cleared next character quest for NPC " + npcKey);
			}
		}

		/// <summary>
		/// Null for a blank key or when nothing is cached for the NPC.
		/// </summary>
		private Quest GetNextCharacterQuest(string npcKey) {
			if (string.IsNullOrEmpty(npcKey)) {
				return null;
			}

			Quest nextQuest;
			nextCharacterQuests.TryGetValue(npcKey, out nextQuest);
			return nextQuest;
		}

		/// <summary>
		/// Recomputed on every read: the first MAIN quest in activeQuests, or null.
		/// </summary>
		public Quest MainQuest {
			get {
				for (int i = 0; i < activeQuests.Count; i++) {
					var activeQuest = activeQuests[i];
					if (activeQuest.QuestType == QuestType.MAIN) {
						return activeQuest;
					}
				}
				return null;
			}
		}

		public void CheckQuestsAsync(System.Action onComplete) {
			StartCoroutine(CheckQuestsCoroutine(onComplete));
		}

		/// <summary>
		/// Runs the checks through Instance's safe coroutine and calls onComplete once they finish.
		/// </summary>
		private IEnumerator CheckQuestsCoroutine(System.Action onComplete) {
			//Initialise the quests
			var safeCoroutine = Instance.StartSafeCoroutine(CheckQuestsSubCoroutine());
			yield return safeCoroutine.coroutine;

			if (onComplete != null) {
				onComplete();
			}
		}

		/// <summary>
		/// Checks quests one at a time, waiting for each callback before moving on; when the user
		/// does not own the current episode, every active quest is also locked.
		/// </summary>
		private IEnumerator CheckQuestsSubCoroutine() {
			bool isBusy = false;
			Debug.LogWarning("Checking quests");
			bool subscribed = PermissionManager.Instance.HasEpisode(CurrentEpisode.Code);
			Debug.LogWarning("Subscribed " + subscribed);
			for (int i = 0; i < activeQuests.Count; i++) {
				var q = activeQuests[i];
				isBusy = true;
				q.CheckQuestAsync(delegate() {
					isBusy = false;
				});
				if (!subscribed) {
					q.Lock(true);
				}

				while (isBusy) {
					yield return null;
				}
			}
		}

		public void DropQuest(Quest quest) {
			DropQuest(quest, false);
		}
		/// <summary>
		/// Completed quests stay unless allowDropCompleted is set; the drop callback fires whether
		/// or not the quest was in activeQuests.
		/// </summary>
		public void DropQuest(Quest quest, bool allowDropCompleted) {
			if (quest == null) {
				return;
			}

			if (!allowDropCompleted && quest.IsCompleted) {
				return;
			}

			activeQuests.Remove(quest);
			if (onQuestDrop != null) {
				onQuestDrop(quest);
			}
		}

		/// <summary>
		/// Searches allQuests, so handed-in quests are found too; keys match ignoring case.
		/// </summary>
		public Quest GetQuest(string questKey) {
			if (string.IsNullOrEmpty(questKey)) {
				return null;
			}
			
			return allQuests.FirstOrDefault(q => q.QuestKey.Equals(questKey, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Each prerequisite kind can be skipped by its flag, and any other prerequisite type is
		/// ignored. The first unmet one returns false, e.g. an item prerequisite needing 3 of an
		/// item when the player holds 2.
		/// </summary>
		public bool MeetsPrerequisites(Quest quest, bool checkQuests = true, bool checkItems = true, bool checkLevel = true) {
			if (quest.prerequisites == null) {
				return true;
			}
			for (int i = 0; i < quest.prerequisites.Count; i++) {
				var prereq = quest.prerequisites[i];

				if (prereq is ItemPrerequisite && checkItems) {
					ItemPrerequisite ip = (ItemPrerequisite)prereq;
					if (ConditionManager.Instance.HasItem(ip.ItemKey, ip.ItemAmount)) {
						continue;
					}
					return false;
				}
				
				if (prereq is QuestPrerequisite && checkQuests) {
					QuestPrerequisite qp = (QuestPrerequisite)prereq;
					if (ConditionManager.Instance.IsQuestComplete(qp.QuestKey)) {
						continue;
					}
					return false;
				}

				if (prereq is LevelPrerequisite && checkLevel) {
					LevelPrerequisite lp = (LevelPrerequisite)prereq;
					if (!ConditionManager.Instance.MeetsOrExceedsLevel(lp.CharLevelId)) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// When several level prerequisites exist, the last one in the list wins; 0 means none.
		/// </summary>
		public int GetQuestPrereqLevel(Quest quest) {
			LevelPrerequisite levelReq = null;
			
			foreach (var prereq in quest.prerequisites) {
				if (prereq is LevelPrerequisite) {
					levelReq = (LevelPrerequisite)prereq;
				}
			}

			if (levelReq != null)
				return levelReq.CharLevelId;

			return 0;
		}

		public Quest FindAcceptedQuest(string questKey) {
			return FindAcceptedQuest(questKey, false);
		}

		/// <summary>
		/// Searches activeQuests only; keys match exactly unless ignoreCase is set.
		/// </summary>
		public Quest FindAcceptedQuest(string questKey, bool ignoreCase) {
			if (string.IsNullOrEmpty(questKey)) {
				return null;
			}

			if (ignoreCase) {
				return activeQuests.FirstOrDefault(q => q.QuestKey.Equals(questKey, StringComparison.OrdinalIgnoreCase));
			}
			return activeQuests.FirstOrDefault(q => q.QuestKey.Equals(questKey));
		}

		/// <summary>
		/// First quest in allQuests whose chapter key matches exactly; quests with no chapter key
		/// are skipped.
		/// </summary>
		public Quest FindQuestByRAChapter(string chapterKey) {
			if (string.IsNullOrEmpty(chapterKey)) {
				return null;
			}

			for (int i = 0; i < allQuests.Count; i++) {
				var q = allQuests[i];
				if (q.UnlockableRAChapterKey != null && q.UnlockableRAChapterKey.Equals(chapterKey)) {
					return q;
				}
			}

			return null;
		}

		/// <summary>
		/// Completed quests do not receive variable updates.
		/// </summary>
		public void UpdateQuestVariables(string variableKey, string value) {
			if (string.IsNullOrEmpty(variableKey)) {
				return;
			}

			foreach (Quest q in activeQuests) {
				if (!q.IsCompleted) {
					q.UpdateVariable(variableKey, value);
				}
			}
		}

		/// <summary>
		/// The |= makes every non-completed quest process the event even after one has already
		/// turned dirty; returns true if any quest was committed.
		/// </summary>
		public bool ProcessEvent(QuestEvent qe) {
			bool isDirty = false;
			// For every non-complete quest, process the event
			foreach (Quest q in activeQuests) {
				if (!q.IsCompleted) {
					QuestEventResult qer = new QuestEventResult();
					q.ProcessEvent(qe, qer);
					isDirty |= PostProcessEventForQuest(q, qe, qer);
				}
			}
			return isDirty;
		}

		/// <summary>
		/// Commits updates to the given quest if it is dirty, and sets it to show in the quest indicator
		/// </summary>
		/// <returns>True if quest was previously marked as dirty</returns>
		private bool PostProcessEventForQuest(Quest q, QuestEvent qe, QuestEventResult qer) {
			if (!qer.dirty) {
				return false;
			}

			if (qe.Type != "GraphComplete") {
				if (q.ToShowStatus == Quest.UpdateStatus.None) {
					q.ToShowStatus = Quest.UpdateStatus.Updated;
				}
			}

			UpdateQuest(q);
			return true;
		}

		/// <summary>
		/// Guards GoToNextMainQuest against overlapping requests; cleared once the started quest
		/// reports back.
		/// </summary>
		public bool WaitingForMainQuest;
		public void GoToNextMainQuest(System.Action<bool> callback = null) {
			if (WaitingForMainQuest) {
				return;
			}

			WaitingForMainQuest = true;

			var startNewQuestCallback = new Action<bool, Quest>((questStarted, quest) => {
				WaitingForMainQuest = false;

				if (callback != null) {
					callback(questStarted);
				}
			});

			// Otherwise start the next main quest
			TAExtensionRequestUtility.GetNextMainQuest(smartFox, (quest) => {
				if (quest == null) {
					Debug.LogError("No main quest found, this should never happen");
					startNewQuestCallback(false, null);
					return;
				}

				Debug.LogWarning("checking if has episode  " + CurrentEpisode.Code);
				if (!PermissionManager.Instance.HasEpisode(CurrentEpisode.Code)) {
					quest.Lock(true);
				}

				// Start the quest locally
				StartQuestAsync(quest.QuestKey, (bool success) => {
					startNewQuestCallback(success, quest);
				});

				// Load the episode UI if platfrom data demands it
				if (quest.IsEndEpisodeQuest) {
					var nextEp = NextEpisode;

					// If episode isn't released in this platform
					if (!EpisodeManager.Instance.IsEpisodeActive(nextEp.Code)) {
						UIGamePanelManager.Instance.AddToShowStack<UIEpisodeTeaserPanel>().Populate(NextEpisode);		// Show teaser
						OfferCharacterSidequest(false);
						return;
					}

					// If user doesn't have the next episode
					if (!PermissionManager.Instance.HasEpisode(nextEp.Code)) {
						// block nexts quest until payment
						UIGamePanelManager.Instance.AddToShowStack<UIEpisodePaywallPanel>();
						return;
					}

					// Load wayfinding UI
					UIGamePanelManager.Instance.AddToShowStack<UIEpisodeTransitionPanel>().Populate(nextEp);
				}
			});
		}

		public bool HasMainQuest {
			get { return MainQuest != null; }
		}

		/// <summary>
		/// E.g. with three side quests active the count is not below the cap, so this is false.
		/// </summary>
		public bool IsSideQuestSlotAvailable
		{
			get { return activeQuests.FindAll
						(q => q.QuestType == QuestType.SIDE).Count < MaxSidequests; }
		}

		/// <summary>
		/// FindAll returns a new list on every call, so callers can iterate while activeQuests
		/// changes.
		/// </summary>
		public IEnumerable<Quest> FindActiveSidequests() {
			return activeQuests.FindAll(q => q.QuestType == QuestType.SIDE);
		}

		private bool HasActiveSidequests {
			get { return activeQuests.FindAll(q => q.QuestType == QuestType.SIDE).Count > 0; }
		}

		public bool HasActiveQuests
		{
			get { return activeQuests.Count > 0; }
		}

		public bool HasSideQuest
		{
			get { return activeQuests.FindAll(q => q.QuestType == QuestType.SIDE).Count > 0; }
		}

		public bool HasSideQuestMission
		{
			get { return activeQuests.FindAll(q => q.QuestType == QuestType.SIDE && q.questSubtype == Quest.QuestSubtype.Mission).Count > 0; }
		}

		/// <summary>
		/// Offers the next sidequest. Used for both scheduled random offers and immediate ones.
		/// </summary>
		/// <param name="delayed">If set to <c>true</c>, this will follow a random schedule, it cancels itself when the player enters a main room.
		/// If set to <c>false</c>, this is an immediate request and can run in any room.</param>
		public void OfferCharacterSidequest(bool delayed) {
			// A delayed offer starts only if none is already scheduled; an immediate one always
			// starts another coroutine.
			if (delayed) {
				if (!isCharacterSidequestOfferScheduled) {
					StartCoroutine(ScheduleCharacterSidequestOfferCoroutine());
				}
			} else {
				StartCoroutine(OfferCharacterSidequestAsapCoroutine());
			}
		}

		/// <summary>
		/// Polls every five seconds without the room restriction. Clearing the flag after offering
		/// also ends a scheduled offer still waiting, since that loop checks the flag after each
		/// wait.
		/// </summary>
		private IEnumerator OfferCharacterSidequestAsapCoroutine() {
			bool canOffer = false;
			while (!canOffer) {
				canOffer = CanOfferCharacterSidequest(false);
				if (canOffer) {
					OfferNextSidequest();
					isCharacterSidequestOfferScheduled = false;
				} else {
					yield return new WaitForSeconds(5.0f);
				}
			}
		}

		private bool isCharacterSidequestOfferScheduled;
		/// <summary>
		/// The flag is set first so repeated delayed calls do not stack; after the random 60 to 90
		/// second wait it polls every 10 seconds until an offer goes out or the flag is cleared.
		/// </summary>
		private IEnumerator ScheduleCharacterSidequestOfferCoroutine() {
			isCharacterSidequestOfferScheduled = true;

			var randomWait = UnityEngine.Random.Range(MinSidequestPollTime, MaxSidequestPollTime);
			yield return new WaitForSeconds(randomWait);

			while (isCharacterSidequestOfferScheduled) {
				if (CanOfferCharacterSidequest(true)) {
					OfferNextSidequest();
					isCharacterSidequestOfferScheduled = false;
				} else {
					yield return new WaitForSeconds(10f);
				}
			}
		}

		/// <summary>
		/// Scheduled offers are limited to three named rooms. All offers need no transition in
		/// progress, no side quest active at all, which is stricter than a free slot, and no panel
		/// or dialog showing.
		/// </summary>
		private bool CanOfferCharacterSidequest(bool scheduled) {
			// Only offer sq in main areas
			if (scheduled) {
				if (ExplorableRoomLogic.instance == null) {
					return false;
				}
                
				string roomKey = ExplorableRoomLogic.instance.RoomKey;

				if (!(roomKey == "NML_Town" ||
				      roomKey == "FL_TopDeck" ||
				      roomKey == "NML_BusinessDistrict")) {
					return false;
				}
			}

			// Don't offer while in transit - offer when at new location. Move to HUD
			if (TransitionManager.IsTransitioning) {
				return false;
			}

			// Don't offer if we're already doing one
			if (HasActiveSidequests || !IsSideQuestSlotAvailable) {
				return false;
			}

			// Don't offer if we're minigame etc
			if (!UIGamePanelManager.Instance || UIGamePanelManager.Instance.IsPanelShowing()
			    || UIGamePanelManager.Instance.TheHUD.UICommunicator.IsDialogShowing)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Only Character subtype quests whose conditions pass are offered. The dialogue key comes
		/// from the first task's initial dialogue, and the offer graph is spoken by the giver
		/// through the HUD.
		/// </summary>
		private void OfferNextSidequest() {
			TAExtensionRequestUtility.GetNextSideQuest(smartFox, (q) => {
				if (q != null && q.questSubtype == Quest.QuestSubtype.Character) {
					if (!ConditionManager.Instance.CheckConditions(q.PrerequisiteConditions)) {
						return;
					}

					Debug.Log("Next sidequest = " + q.key);
					string dialogueKey = "";

					var questTask = q.FindTask(q.FirstTaskKey);
					if (questTask != null && questTask.initDialogue != null) {
						dialogueKey = questTask.initDialogue.graphKey;
					}

					var beldarel = CreateGiveQuestDialogue(q.GiverKey, q.GiverText, q.key, dialogueKey);
					UIGamePanelManager.Instance.TheHUD.UICommunicator.SaySomething(q.GiverKey, beldarel);
				}
			});
		}

		public void DEBUG_GetCharacterSideQuest() {
			OfferNextSidequest();
		}

		/// <summary>
		/// The slot cap is only enforced when checkIfValid is set. A quest found in allQuests that
		/// is already accepted is rejected.
		/// </summary>
		public bool ValidateQuestToStart(string questKey, bool checkIfValid) {
			if (checkIfValid && !IsSideQuestSlotAvailable) {
				Debug.LogError("[QUEST] Can't start quest " + questKey + ", player has MaxSideQuests");
				return false;
			}

			if (string.IsNullOrEmpty(questKey)) {
				Debug.LogError("[QUEST] Can't start quest, null or empty quest key");
				return false;
			}

			Quest quest = GetQuest(questKey);
			if (quest != null && quest.IsAccepted) {
				Debug.LogError("[QUEST] Can't start quest " + questKey + ", player already has it");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Starts the quest with the given key. Returns a delegate that has the quest object as its value,
		/// or calls the delegate back with a null quest if it is unsuccessful.
		/// </summary>
		/// <param name="questKey">Quest key.</param>
		/// <param name="checkIfValid">Set to false if the user should already have the ability to start this quest.</param>
		public void StartQuest(string questKey, bool checkIfValid = false) {
			Debug.Log("[QUEST] Attempting to start quest " + questKey);

			if (!ValidateQuestToStart(questKey, checkIfValid)) {
				return;
			}

			StartCoroutine(StartQuestCoroutine(questKey));
		}

		/// <summary>
		/// Reports false only on failed validation; otherwise reports true when the start coroutine
		/// finishes, even if the server returned no quest.
		/// </summary>
		public void StartQuestAsync(string questKey, System.Action<bool> onComplete, bool checkIfValid = false) {
			Debug.Log("[QUEST] Attempting to start quest async " + questKey);

			if (!ValidateQuestToStart(questKey, checkIfValid)) {
				if (onComplete != null) {
					onComplete(false);
				}
				return;
			}

			StartCoroutine(StartQuestCoroutine(questKey, onComplete));
		}

		/// <summary>
		/// Wraps every transaction added during the start in one "InitNewQuest" group. Callback
		/// exceptions are logged so the coroutine still completes.
		/// </summary>
		private IEnumerator StartQuestCoroutine(string questKey, System.Action<bool> onComplete = null) {
			Requests.RequestManager.Instance.UserTransactionStack.Start(GameCore.Instance.SmartFox, "InitNewQuest");

			var safeCoroutine = Instance.StartSafeCoroutine(StartQuestSubCoroutine(questKey));
			yield return safeCoroutine.coroutine;

			Requests.RequestManager.Instance.UserTransactionStack.End("InitNewQuest");

			if (onComplete != null) {
				try {
					onComplete(true);
				} catch (Exception e) {
					Debug.LogException(e, this);
				}
			}			
		}

		/// <summary>
		/// Steps run strictly in order: fetch from the server, apply the start transaction, load
		/// room props, then start locally; each wait yields frame by frame until its callback
		/// fires.
		/// </summary>
		private IEnumerator StartQuestSubCoroutine(string questKey) {
			Quest quest = null;

			//Request the quest from the server
			bool isBusy = true;
			TAExtensionRequestUtility.GetQuest(smartFox, questKey, (q) => {
				quest = q;
				isBusy = false;
			});
			while (isBusy) {
				yield return null;
			}

			if (quest == null) {
				Debug.LogError("[QUEST] Can't start quest " + questKey + ", could not retrieve from server");
			} else {
				//USERTRANSACTION: START QUEST
				isBusy = true;
				// The element's callback replaces the local quest with the one it returns, and
				// later steps use that object.
				var element = new StartUserQuestElement(q => {
					quest = q;
					isBusy = false;
					return true;
				});

				element.Apply(quest);
				while (isBusy) {
					yield return null;
				}
				Requests.RequestManager.Instance.UserTransactionStack.Add(smartFox, element);

				// Start distributed object loading - Quest / Objective Props
				if (ExplorableRoomLogic.instance != null) {
					var startedQuestKey = quest.QuestKey;

					isBusy = true;
					ExplorableRoomLogic.instance.LoadQuestPropsAsync(startedQuestKey, () => {
						isBusy = false;
					});
					while (isBusy) {
						yield return null;
					}
				}

				// start quest locally
				yield return StartCoroutine(StartQuestLocallyCoroutine(quest));
			}
		}

		/// <summary>
		/// Applying the element clears the quest's dirty flag through this callback.
		/// </summary>
		public UpdateUserQuestElement CreateUpdateQuestTransactionElement() {
			return new UpdateUserQuestElement(uq => {
				uq.quest.IsDirty = false;
				return true;
			});
		}

		/// <summary>
		/// Nothing is queued when Apply returns false.
		/// </summary>
		public void UpdateQuest(Quest quest) {
			var element = CreateUpdateQuestTransactionElement();
			var userQuest = new UserQuest(quest);
			if (!element.Apply(userQuest)) {
				return;
			}
			RequestManager.Instance.UserTransactionStack.Add(smartFox, element);
		}

		/// <summary>
		/// After InitAsync finishes, an unfinished quest joins activeQuests and fires onQuestStart;
		/// every quest joins allQuests, is marked NewQuest, and side quests are also pushed to the
		/// server. It then waits for a full quest check.
		/// </summary>
		private IEnumerator StartQuestLocallyCoroutine(Quest quest) {
			if (quest == null) {
				yield break;
			}
			bool isBusy = false;
			isBusy = true;
			quest.InitAsync(delegate() {
				isBusy = false;
			});
			while (isBusy) {
				yield return null;
			}

			//add to active quest list
			if (!quest.IsHandedIn) {
				activeQuests.Add(quest);
				Debug.Log("Active Quest: " + quest.QuestKey);
				if (quest.CurrentTask != null) {
					Debug.Log("        Task: " + quest.CurrentTask.name);
				}
				if (onQuestStart != null) {
					onQuestStart(quest);
				}
			}
			//add to full quest list
			allQuests.Add(quest);

			// Show new quest onscreen
			quest.ToShowStatus = Quest.UpdateStatus.NewQuest;

			// Update the RTDB with latest active quest list
			if (quest.QuestType == QuestType.SIDE) {
				UpdateQuest(quest);
			}

			isBusy = true;
			// Local item check
			CheckQuestsAsync(delegate {
				isBusy = false;
			});

			// The chat message is posted while the quest check is still running.
			if (UIChatBox.instance != null) {
				UIChatBox.ProcessStaticChatSpeech("Quest Accepted - " + quest.name, UIChatBox.ChatMessageType.combat_miss);
			}

			while (isBusy) {
				yield return null;
			}
		}

		/// <summary>
		/// Reports through callback whether the clone web request returned no error.
		/// </summary>
		public void DEBUG_CloneUser(string username, System.Action<bool> callback = null) {
			StartCoroutine(Clone(username, "asdf", callback));
		}

		public void DEBUG_LoadUser(string username, System.Action<bool> callback = null) {
			StartCoroutine(Load(username, callback));
		}

		/// <summary>
		/// Posts a JSON body with username and password, sending the session user variable as the
		/// Authorization header.
		/// </summary>
		private IEnumerator Clone(string username, string password, System.Action<bool> callback = null) {
			JSONClass cloneParams = new JSONClass();
			cloneParams.Add("username", new JSONData(username));
			cloneParams.Add("password", new JSONData(password));
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add("Content-Type", "application/json");
			headers.Add("Authorization", GameCore.Instance.SmartFox.MySelf.GetVariable("session").GetStringValue());
			var url = string.Format("{0}/user/clone", GameCore.Instance.gameVersion.aetherlightApiUrl);
			WWW data = new WWW(url, System.Text.Encoding.UTF8.GetBytes(cloneParams.ToString()), headers);
			yield return data;
			if (data.error != null) {
				Debug.Log("[Clone] " + data.error);
				if (callback != null) {
					callback(false);
				}
				yield break;
			} else {
				Debug.Log("[Clone] Finished cloning avatar");
				if (callback != null) {
					callback(true);
				}
				yield break;
			}
		}

		/// <summary>
		/// Posts an empty JSON object; the username is appended to the request path.
		/// </summary>
		private IEnumerator Load(string username, System.Action<bool> callback = null) {
			JSONClass cloneParams = new JSONClass();
			Debug.Log(cloneParams.ToString());
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add("Content-Type", "application/json");
			headers.Add("Authorization", GameCore.Instance.SmartFox.MySelf.GetVariable("session").GetStringValue());
			var url = string.Format("{0}/user/load/" + username, GameCore.Instance.gameVersion.aetherlightApiUrl);
			WWW data = new WWW(url, System.Text.Encoding.UTF8.GetBytes(cloneParams.ToString()), headers);
			yield return data;
			if (data.error != null) {
				Debug.Log("[Load] " + data.error);
				if (callback != null) {
					callback(false);
				}
				yield break;
			} else {
				Debug.Log("[Load] Finished loading avatar");
				if (callback != null) {
					callback(true);
				}
				yield break;
			}
		}

		/// <summary>
		/// Created lazily: an existing component in the scene is reused, otherwise a new GameObject
		/// is made and kept across scene loads.
		/// </summary>
		private static QuestManager _instance;
		public static QuestManager Instance {
			get {
				if (_instance == null) {
					_instance = (QuestManager)FindObjectOfType(typeof(QuestManager));
					if (_instance == null) {
						GameObject go = new GameObject("_QuestManager");
						_instance = go.AddComponent<QuestManager>();
						DontDestroyOnLoad(go);
					}
				}
				return _instance;
			}
		}

		/// <summary>
		/// Unlike Instance, reading this never creates the component.
		/// </summary>
		public static bool IsCreated {
			get {
				return _instance != null;
			}
		}

		/// <summary>
		/// activeQuests holds quests not yet handed in; allQuests holds every quest loaded or
		/// started.
		/// </summary>
		public List<Quest> activeQuests = new List<Quest>(0);
		public List<Quest> allQuests = new List<Quest>(0);

		/// <summary>
		/// Keyed by NPC key; filled by PrecacheNextCharacterQuest and emptied by Init and
		/// ClearNextCharacterQuest.
		/// </summary>
		private Dictionary<string, Quest> nextCharacterQuests = new Dictionary<string, Quest>();
		/// <summary>
		/// NPC key to dialogue name to graph; names include "Default", "Default_Item" and item
		/// keys.
		/// </summary>
		public Dictionary<string, Dictionary<string, ExecutionGraph>> npcDialogue = new Dictionary<string, Dictionary<string, ExecutionGraph>>(0);
		public Dictionary<string, ExecutionGraph> allActiveDialogues = new Dictionary<string, ExecutionGraph>(0);
		public Dictionary<string, ExecutionGraph> allDialogues = new Dictionary<string, ExecutionGraph>(0);

		private Dictionary<string, string> mUserQuestGlobals = new Dictionary<string, string>(0);

		/// <summary>
		/// NPC that last received a character quest offer; paired with lastSQOfferTime.
		/// </summary>
		private string lastSQOfferNpc = "";

		/// <summary>
		/// load from the articy data
		/// </summary>
		private Dictionary<string, XMLNode> NPCDetails = new Dictionary<string, XMLNode>();

		/// <summary>
		/// When set, Init unlocks the "SUB" episode through the command manager.
		/// </summary>
		public bool Quickstart_UnlockAllEpisodes = false;
	}
} // QuestSystem
