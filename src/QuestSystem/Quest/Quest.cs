/*
 * Holds one quest's definition and per-user progress, and moves the user through its chain of
 * tasks. FromDefinitionSFSObject parses a definition XML document into tasks, dialogue graphs,
 * prerequisites, conditions and rewards. FromUserSFSObject then restores progress by looking tasks
 * up by key in that definition, so the definition must be loaded first. At run time ProcessEvent
 * passes events to the current task and, for side quests, to the conditions; a finished task
 * advances the chain through coroutines run on QuestManager.Instance, which also receives
 * UpdateQuest calls when state changes. HandIn grants rewards inside a server transaction, and
 * ToDefinitionXML and ToUserDetails write the two halves back out.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.Linq;
using BeldaRel;
using System.Collections;
using SimpleJSON;
using Item;
using Sfs2X.Entities.Data;
using Xml;
using Requests;
using Bundles;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;

namespace QuestSystem
{
	/// <summary>
	/// Unity serializes the public fields and savedIdent, but _ident, _currentTaskKey and _status
	/// are NonSerialized, so after deserialization the status and current task come back empty
	/// until FromUserSFSObject runs again.
	/// </summary>
	[Serializable]
	public class Quest
	{
		/// <summary>
		/// User progress status
		/// </summary>
		public enum QuestStatus
		{
			/// <summary>None</summary>
			N,
			/// <summary>Started</summary>
			S,
			/// <summary>Completed</summary>
			C,
			/// <summary>Handed in</summary>
			H,
		}

		/// <summary>
		/// Member names are stored as text: CreateCategoryIconBundleKey uses them as bundle inner
		/// keys, GetCategoryIcon parses them back, and the catIcon attribute holds them. Renaming a
		/// member breaks existing bundles and definitions.
		/// </summary>
		public enum CategoryIconType
		{
			/// <summary>
			/// First member, so it is CategoryIcon's default when catIcon is absent or is not a
			/// member name.
			/// </summary>
			Unknown,
			Craft,
			Fight,
			Find,
			Puzzle,
			Story,
			Task,
		}

		/// <summary>
		/// Job board location
		/// </summary>
		public enum SideQuestJobBoardLocation
		{
			/// <summary>
			/// SideQuestShowOnJobBoard is saved as this enum's integer value, and None (0) is left
			/// out when writing, so the member order is part of the saved format.
			/// </summary>
			None,
			NML_Printshop,
			NML_RacingPit,
			FL_TopDeck,
			SM_SlurryCamp,
			GP_Tunnels
		}

		/// <summary>
		/// Side quest reset period
		/// </summary>
		public enum SideQuestResetType
		{
			/// has no reset time
			None,
			ResetDaily,
			ResetWeekly
		}

		/// <summary>
		/// Update status
		/// </summary>
		public enum UpdateStatus
		{
			/// <summary>Nothing changed</summary>
			None,
			/// <summary>Task/stage updated</summary>
			Updated,
			/// <summary>Quest handed in</summary>
			Completed,
			/// <summary>New task added</summary>
			NewTask,
			/// <summary>New quest added</summary>
			NewQuest,
		}

		/// <summary>
		/// Special quest subtype
		/// </summary>
		public enum QuestSubtype
		{
			/// <summary>
			/// FromDefinitionSFSObject falls back to Mission when SUBTYPE is empty; any other value
			/// is parsed by member name.
			/// </summary>
			Character,
			Mission
		}

		/// <summary>
		/// Set only from the desc text node when the definition is loaded.
		/// </summary>
		public string Description { get; private set; }

		/// <summary>
		/// Quest type determines quest behaviours: main, infinite, secondary
		/// </summary>
		public QuestType QuestType { get; private set; }

		/// <summary>
		/// Quest active
		/// </summary>
		public bool IsActive { get; set; }

		/// <summary>
		/// This quest's key
		/// </summary>
		public string QuestKey
		{
			get
			{
				return key;
			}
		}

		/// <summary>
		/// String representation of this Quest's unique GUID
		/// </summary>
		public string IdentString
		{
			get
			{
				return this.savedIdent;
			}
		}

		/// <summary>
		/// A <a href="https://en.wikipedia.org/wiki/Universally_unique_identifier">GUID</a> that is unique to each <see cref="QuestSystem.Quest"/>
		/// </summary>
		public System.Guid Ident
		{
			get
			{
				// The GUID is parsed lazily on first read, because _ident is NonSerialized and
				// comes back empty after deserialization while savedIdent keeps the string.
				if (_ident == System.Guid.Empty && !System.String.IsNullOrEmpty(this.savedIdent))
					try
					{
						_ident = new System.Guid(this.savedIdent);
					}
					catch
					{
						// A savedIdent that is not a valid GUID makes the constructor throw; the
						// identity is then reset to Guid.Empty and savedIdent is overwritten with
						// its 32-digit N form, so later reads parse without error.
						_ident = System.Guid.Empty;
						this.savedIdent = _ident.ToString("N");
					}
				return _ident;
			}
		}

		/// <summary>
		/// Key of the RA chapter unlocked when the quest is handed in
		/// </summary>
		public string UnlockableRAChapterKey { get; set; }

		/// <summary>
		/// key indicating quest is being saved and the script should be parsed before saving
		/// </summary>
		public bool IsSaving { get; set; }

		/// <summary>
		/// Subtype prefix that marks a bundle key as a category icon; IsCategoryIconBundleKey tests
		/// for it with an ordinal StartsWith.
		/// </summary>
		private const string CategoryIconBundleKeySubtypePrefix = "ICN";

		/// <summary>
		/// Quest name
		/// </summary>
		public string name;
		/// <summary>
		/// Read through QuestKey, filled from KEY in FromDefinitionSFSObject, and stored as
		/// QuestManager's previous main quest key on hand-in.
		/// </summary>
		public string key;

		/// <summary>
		/// Ident string is permanent, unique and serializable.
		/// </summary>
		[SerializeField]
		private string savedIdent = string.Empty;
		/// <summary>
		/// Rebuilt from savedIdent by the Ident getter, so only the string form needs to persist.
		/// </summary>
		[NonSerialized]
		private Guid _ident = Guid.Empty;

		public CategoryIconType CategoryIcon { get; set; }
		/// <summary>
		/// Definition tasks. FindTask searches this list by key, and the chain order comes from
		/// FirstTaskKey and each task's next-task key, not from list order.
		/// </summary>
		public List<QuestTask> tasks = new List<QuestTask>(0);

		/// <summary>
		/// Determines how the user interface interprets and displays a quest
		/// </summary>
		public QuestSubtype questSubtype = QuestSubtype.Mission;

		/// <summary>
		/// Defines whether the quest has been defined in Game Definition data
		/// </summary>
		public bool defnLoaded;

		/// <summary>
		/// Defines whether the quest has been updates with user data
		/// </summary>
		public bool userDataLoaded;

		/// <summary>
		/// Filled from prereq nodes; ToDefinitionSFSObject sorts these into separate arrays by
		/// runtime type.
		/// </summary>
		public List<BaseQuestPrerequisite> prerequisites = new List<BaseQuestPrerequisite>(0);
		public List<QuestCondition> conditions = new List<QuestCondition>(0);
		/// <summary>
		/// Tasks the user has started, in start order. Entries are the same objects as in tasks,
		/// because both StartTaskAsync and FromUserSFSObject add the result of FindTask.
		/// </summary>
		public List<QuestTask> userTasks = new List<QuestTask>(0);
		/// <summary>
		/// Holds both the default values from the definition and the user's current values, which
		/// ToDefinitionXML and ToUserDetails write separately. The LockedState entry holds the
		/// integer EpisodeCode that CheckIsLocked tests.
		/// </summary>
		public Dictionary<string, string> Variables = new Dictionary<string, string>(0);

		public string FirstTaskKey { get; set; }
		/// <summary>
		/// True for a quest that has no tasks and is not yet completed; CheckQuestAsync uses it so
		/// it does not try to start a task chain that does not exist.
		/// </summary>
		public bool IsEndEpisodeQuest { get { return !IsCompleted && tasks.Count == 0; } }

		public string GiverKey { get; set; }
		public string InitialText { get; set; }
		public string CompleteText { get; set; }
		public string GiverText { get; set; }
		public string QuestionText { get; set; }
		public bool Priority { get; set; }
		public string OnCompleteCommands { get; set; }
		public string OnStartCommands { get; set; }
		public string PrerequisiteConditions { get; set; }
		public string QuestPool { get; set; }
		public SideQuestResetType QuestResetType { get; set; }
		public bool AvailableMonday { get; set; }
		public bool AvailableTuesday { get; set; }
		public bool AvailableWednesday { get; set; }
		public bool AvailableThursday { get; set; }
		public bool AvailableFriday { get; set; }
		public bool AvailableSaturday { get; set; }
		public bool AvailableSunday { get; set; }

		public List<QuestRoomData> questRooms = new List<QuestRoomData>();
		public string roomKey;

		//quest pre-requisites
		public int level;
		/// <summary>
		/// Built from the first package node of the definition. ToDefinitionXML calls rewards.ToXml
		/// with no null check, so rewards must be set before a definition is written.
		/// </summary>
		public Package rewards;

		//task data
		public Dictionary<string, Dictionary<string, ExecutionGraph>> npcDialogue = new Dictionary<string, Dictionary<string, ExecutionGraph>>(0);
		/// <summary>
		/// Graphs keyed by graphKey, leaving out those whose name starts with ITM_, which live only
		/// in npcDialogue. Both maps are filled by AddDialogue and FromDefinitionSFSObject, and a
		/// repeated graphKey here makes Dictionary.Add throw.
		/// </summary>
		public Dictionary<string, ExecutionGraph> allDialogue = new Dictionary<string, ExecutionGraph>(0);

		public bool IsDirty;
		public SideQuestJobBoardLocation SideQuestShowOnJobBoard;
		/// <summary>
		/// Written as an integer attribute only when it is not None; a missing or unreadable
		/// attribute reads back as None.
		/// </summary>
		public EpisodeCode EpisodeReq;

		/// <summary>
		/// Each new Quest gets a fresh GUID, kept both as _ident and as its compact N string (32
		/// hex digits, no dashes) in savedIdent.
		/// </summary>
		public Quest()
		{
			_ident = System.Guid.NewGuid();
			this.savedIdent = _ident.ToString("N");
		}

		/// <summary>
		/// QuestType has a private setter, so it can be set only here or by
		/// FromDefinitionSFSObject.
		/// </summary>
		public Quest(QuestType type) : this()
		{
			QuestType = type;
		}

		/// <summary>
		/// Returns false for a null key or an empty subtype, so callers can pass any bundle key.
		/// </summary>
		public static bool IsCategoryIconBundleKey(Bundles.BundleKey key)
		{
			if (key == null || String.IsNullOrEmpty(key.Subtype))
				return false;

			return key.Subtype.StartsWith(CategoryIconBundleKeySubtypePrefix, StringComparison.Ordinal);
		}

		/// <summary>
		/// Example: Fight gives a Quest bundle key with inner key "Fight" and subtype "ICN";
		/// GetCategoryIcon reverses this by parsing the inner key.
		/// </summary>
		public static Bundles.BundleKey CreateCategoryIconBundleKey(CategoryIconType type)
		{
			return new BundleKey(BundleType.Quest, Enum.GetName(typeof(CategoryIconType), type), CategoryIconBundleKeySubtypePrefix);
		}

		/// <summary>
		/// There is no null check, so key must be non-null, and its inner key must be a member name
		/// for the parse to work.
		/// </summary>
		public static CategoryIconType GetCategoryIcon(Bundles.BundleKey key)
		{
			return key.InnerKey.ParseEnum<CategoryIconType>();
		}

		/// <summary>
		/// Variable name that Lock writes and RemoveVariable clears, and that CheckIsLocked reads.
		/// </summary>
		private const string LockedQuestVarName = "LockedState";
		/// <summary>
		/// Element and attribute names shared by ToDefinitionXML and FromDefinitionSFSObject;
		/// changing one changes the stored format in both directions.
		/// </summary>
		private const string QuestDefinitionNodeName = "defn";
		private const string SideQuestTypeAttrName = "questType";
		private const string FirstTaskKeyAttrName = "first";
		private const string DescriptionTextNodeName = "desc";
		private const string InitialTextNodeName = "init";
		private const string CompleteTextNodeName = "complete";
		private const string GiverTextNodeName = "giverText";
		private const string QuestionTextNodeName = "questionText";
		private const string GiverKeyAttrName = "giver";
		private const string CategoryIconAttrName = "catIcon";
		private const string IsActiveAttrName = "isActive";
		private const string PriorityAttrName = "priority";
		private const string OnStartCommandsTextNodeName = "onStart";
		private const string OnCompleteCommandsTextNodeName = "onComplete";
		private const string UnlockRAChapterAttrName = "raChapter";
		private const string VariableNodeName = "var";
		private const string KeyAttrName = "key";
		private const string ValueAttrName = "value";
		private const string EpisodeReqAttrName = "episodeCode";
		private const string SideQuestShowOnJobBoardAttrName = "showOnJobBoard";
		private const string PrerequisiteConditionsNodeName = "prerequisiteConditions";
		private const string QuestResetTypeName = "questResetType";
		private const string QuestPoolName = "pool";
		private const string ShowMondayName = "monday";
		private const string ShowTuesdayName = "tuesday";
		private const string ShowWednesdayName = "wednesday";
		private const string ShowThursdayName = "thursday";
		private const string ShowFridayName = "friday";
		private const string ShowSaturdayName = "saturday";
		private const string ShowSundayName = "sunday";

		/// <summary>
		/// Task this player is on.
		/// </summary>
		[NonSerialized]
		private string _currentTaskKey;
		/// <summary>
		/// Resolved by a linear search of tasks on every read, so it returns null both when no task
		/// is current and when the key matches no task.
		/// </summary>
		public QuestTask CurrentTask { get { return _currentTaskKey != null ? FindTask(_currentTaskKey) : null; } }
		[NonSerialized]
		private QuestStatus _status = QuestStatus.N;
		public QuestStatus UserStatus { get { return _status; } }

		/// <summary>
		/// The last change to show in the UI. It is saved as showStatus in the user details and
		/// restored only when that attribute parses.
		/// </summary>
		private UpdateStatus toShowStatus;
		/// <summary>
		/// These checks rely on the order N &lt; S &lt; C &lt; H: for example, a handed-in quest
		/// (H) also counts as accepted and completed.
		/// </summary>
		public bool IsAccepted { get { return _status >= QuestStatus.S; } }
		public bool IsCompleted { get { return _status >= QuestStatus.C; } }
		public bool IsHandedIn { get { return _status >= QuestStatus.H; } }

		/// <summary>
		/// Resets only the status to N; the current task key, userTasks and Variables stay as they
		/// are.
		/// </summary>
		public void SetAbandoned()
		{
			_status = QuestStatus.N;
		}

		public void AddTask(QuestTask questTask)
		{
			tasks.Add(questTask);
		}

		/// <summary>
		/// For an NPC-bound graph, the inner key is the NPC key unless the graph name starts with
		/// ITM_, in which case the name itself is the key. Example: graph "ITM_x" for npc1 goes to
		/// npcDialogue["npc1"]["ITM_x"], and any other graph for npc1 goes to
		/// npcDialogue["npc1"]["npc1"]. A second graph under the same inner key is ignored.
		/// </summary>
		public void AddDialogue(ExecutionGraph graph)
		{
			string name = graph.name;
			if (!name.StartsWith("ITM_"))
			{
				allDialogue.Add(graph.graphKey, graph);
			}

			if (!string.IsNullOrEmpty(graph.npcKey))
			{
				if (!name.StartsWith("ITM_"))
				{
					name = graph.npcKey;
				}

				if (npcDialogue.ContainsKey(graph.npcKey))
				{
					if (!npcDialogue[graph.npcKey].ContainsKey(name))
						npcDialogue[graph.npcKey].Add(name, graph);
				}
				else
				{
					npcDialogue.Add(graph.npcKey, new Dictionary<string, ExecutionGraph> { { name, graph } });
				}
			}
		}

		const char quote = '\"';

		/// <summary>
		/// Parses lines of the form name = "value". Blank lines are skipped, both sides are
		/// trimmed, and the split is at the first '=', so `k = "a=b"` gives key k and value a=b. An
		/// unquoted value is logged as an error but still stored as written, and a name already in
		/// Variables makes Add throw.
		/// </summary>
		public void InitVars(string vars)
		{
			if (vars == null || vars.Trim().Equals(""))
				return;
	
			Debug.Log(name);
			Debug.Log(vars);
			IEnumerable<string> temp = StringUtil.SplitStringByNewlines(vars);
			foreach (string line in temp)
			{
				if (!line.Trim().Equals(""))
				{
					int index = line.IndexOf("=");
					string name = line.Substring(0, index).Trim();
					// Takes everything after the first '='. For `x="1"`, index is 1 and length is
					// 5, so Substring(2, 3) yields "1" with its quotes still on.
					string value = line.Substring(index+1, line.Length-index-1).Trim();

					// Strip out the quotation once it has been confirmed
					if (value.StartsWith(quote.ToString()) && value.EndsWith(quote.ToString()))
					{
						// Removes only the outer pair of quotes, so "1" with quotes becomes 1.
						value = value.Substring(1, value.Length - 2);
					}
					else
					{
						Debug.LogError("Default value must be a string: " + value);
					}

					Variables.Add(name, value);
				}
			}
		}

		/// <summary>
		/// Serialize this quest's user data to XMLNode format for saving to database.
		/// </summary>
		public XMLNode ToUserDetails()
		{
			// Builds a progress element that holds the current task key and showStatus as
			// attributes, with child nodes for the started tasks, graph states, variables and
			// condition states. FromUserSFSObject reads each group back by node type.
			XMLNode doc = new XMLNode("progress");
			doc.SetAttribute("curTask", _currentTaskKey);
			doc.SetAttribute("showStatus", toShowStatus.ToString());

			foreach (QuestTask task in userTasks)
			{
				XMLNode node = task.ToUserXML();
				doc.AddNode(node);
			}
			// Only graphs in allDialogue have their state written, so ITM_ graphs held only in
			// npcDialogue contribute no user state here.
			foreach (KeyValuePair<string, ExecutionGraph> kvp in allDialogue)
			{
				XMLNode node = kvp.Value.ToUserXML();
				doc.AddNode(node);
			}
			foreach (KeyValuePair<string, string> kvp in Variables)
			{
				XMLNode node = new XMLNode(VariableNodeName);
				node.SetAttribute(KeyAttrName, kvp.Key);
				node.SetAttribute(ValueAttrName, kvp.Value);
				doc.AddNode(node);
			}

			foreach (QuestCondition condition in conditions)
			{
				doc.AddNode(condition.ToUserXML());
			}

			return doc;
		}

		/// <summary>
		/// Serialize this quest's description data to XML.
		/// </summary>
		public string ToDefinitionXML()
		{
			// Optional values are written only when non-empty, or when not zero or None for the
			// enum values. Priority, category icon, reset type and the seven day flags are always
			// written, as enum names and True/False strings. Child nodes follow in this order:
			// variables, tasks, graphs, ITM_ graphs, reward package, prerequisites, conditions.
			var root = new XMLNode(QuestDefinitionNodeName);
			root.SetAttribute(PriorityAttrName, Priority.ToString());
			root.SetAttribute(CategoryIconAttrName, CategoryIcon.ToString());

			// Stored as the integer rather than the name, to match the Int32 parse in
			// FromDefinitionSFSObject.
			int showOnJobBoard = (int)SideQuestShowOnJobBoard;
			if (showOnJobBoard != 0)
			{
				root.SetAttribute(SideQuestShowOnJobBoardAttrName, showOnJobBoard.ToString());
			}
			if (EpisodeReq != EpisodeCode.None)
			{
				root.SetAttribute(EpisodeReqAttrName, ((int)EpisodeReq).ToString());
			}
			if (!string.IsNullOrEmpty(FirstTaskKey))
			{
				root.SetAttribute(FirstTaskKeyAttrName, FirstTaskKey);
			}
			if (!string.IsNullOrEmpty(Description))
			{
				root.AddTextNode(DescriptionTextNodeName, Description);
			}
			if (!string.IsNullOrEmpty(CompleteText))
			{
				root.AddTextNode(CompleteTextNodeName, CompleteText);
			}
			if (!string.IsNullOrEmpty(InitialText))
			{
				root.AddTextNode(InitialTextNodeName, InitialText);
			}
			if (!string.IsNullOrEmpty(GiverText))
			{
				root.AddTextNode(GiverTextNodeName, GiverText);
			}
			if (!string.IsNullOrEmpty(QuestionText))
			{
				root.AddTextNode(QuestionTextNodeName, QuestionText);
			}
			if (!string.IsNullOrEmpty(GiverKey))
			{
				root.SetAttribute(GiverKeyAttrName, GiverKey);
			}
			if (!string.IsNullOrEmpty(OnStartCommands))
			{
				root.AddTextNode(OnStartCommandsTextNodeName, OnStartCommands);
			}
			if (!string.IsNullOrEmpty(OnCompleteCommands))
			{
				root.AddTextNode(OnCompleteCommandsTextNodeName, OnCompleteCommands);
			}
			if (!string.IsNullOrEmpty(UnlockableRAChapterKey))
			{
				root.SetAttribute(UnlockRAChapterAttrName, UnlockableRAChapterKey);
			}
			if (!string.IsNullOrEmpty(PrerequisiteConditions))
			{
				root.AddTextNode(PrerequisiteConditionsNodeName, PrerequisiteConditions);
			}

			if (!String.IsNullOrEmpty(QuestPool))
			{
				root.SetAttribute(QuestPoolName, QuestPool);
			}

			root.SetAttribute(QuestResetTypeName, QuestResetType.ToString());
			root.SetAttribute(ShowMondayName, AvailableMonday.ToString());
			root.SetAttribute(ShowTuesdayName, AvailableTuesday.ToString());
			root.SetAttribute(ShowWednesdayName, AvailableWednesday.ToString());
			root.SetAttribute(ShowThursdayName, AvailableThursday.ToString());
			root.SetAttribute(ShowFridayName, AvailableFriday.ToString());
			root.SetAttribute(ShowSaturdayName, AvailableSaturday.ToString());
			root.SetAttribute(ShowSundayName, AvailableSunday.ToString());

			foreach (KeyValuePair<string, string> kvp in Variables)
			{
				XMLNode node = new XMLNode(VariableNodeName);
				node.SetAttribute(KeyAttrName, kvp.Key);
				node.SetAttribute(ValueAttrName, kvp.Value);
				root.AddNode(node);
			}

			foreach (QuestTask task in tasks)
			{
				root.AddNode(task.ToXML());
			}

			foreach (KeyValuePair<string, ExecutionGraph> kvp in allDialogue)
			{
				root.AddNode(kvp.Value.ToXML());
			}

			foreach (KeyValuePair<string, Dictionary<string, ExecutionGraph>> kvp in npcDialogue)
			{
				foreach (KeyValuePair<string, ExecutionGraph> item in kvp.Value)
				{
					// ITM_ graphs are missing from allDialogue, so they are collected from
					// npcDialogue here; otherwise they would drop out of the saved definition.
					if (item.Value.name.StartsWith("ITM_"))
					{
						root.AddNode(item.Value.ToXML());
					}
				}
			}
			root.AddNode(rewards.ToXml());

			foreach (BaseQuestPrerequisite prerequisite in prerequisites)
			{
				root.AddNode(prerequisite.ToDefinitionXML());
			}

			foreach (QuestCondition condition in conditions)
			{
				root.AddNode(condition.ToXML());
			}

			return root.ToString();
		}

		public void FromUserSFSObject(ISFSObject sfsQuest)
		{
			// STATUS is parsed by member name, so it must be N, S, C or H. If DETAILS is empty,
			// only the status is applied and userDataLoaded stays false.
			_status = sfsQuest.GetUtfString("STATUS").ParseEnum<QuestStatus>();
			string user_data_string = sfsQuest.GetUtfStringOrArray("DETAILS");
			XMLNode userDoc = String.IsNullOrEmpty(user_data_string) ? null : XMLNodeHandler.convert(user_data_string);
			if (userDoc != null)
			{
				_currentTaskKey = userDoc.GetString("curTask");
				UpdateStatus status;
				if (userDoc.TryGetEnumAttributeValue<UpdateStatus>("showStatus", out status))
				{
					toShowStatus = status;
				}

				foreach (XMLNode node in userDoc.GetNodesOfType(VariableNodeName))
				{
					// The indexer overwrites the default values loaded from the definition, where
					// Add was used instead.
					Variables[node.GetString(KeyAttrName)] = node.GetString(ValueAttrName);
				}

				// userTasks is rebuilt from scratch. Task nodes whose key matches no definition
				// task are skipped, so with no definition loaded every task is dropped.
				userTasks.Clear();
				IEnumerable<XMLNode> user_task_nodes = userDoc.GetNodesOfType("task");
				foreach (XMLNode user_task_node in user_task_nodes)
				{
					QuestTask task = FindTask(user_task_node.GetString(KeyAttrName));
					if (task != null)
					{
						task.FromUserXML(user_task_node);
						userTasks.Add(task);
					}
				}

				// set exe graph completion state
				IEnumerable<XMLNode> beldarel_nodes = userDoc.GetNodesOfType("beldarel");
				foreach (XMLNode beldarel_node in beldarel_nodes)
				{
					string beldarelKey = beldarel_node.GetString(KeyAttrName);
					ExecutionGraph graph;
					// Graph state is applied through QuestManager's allActiveDialogues rather than
					// this quest's own maps, and keys not found there are ignored.
					if (QuestManager.Instance.allActiveDialogues.TryGetValue(beldarelKey, out graph))
					{
						graph.FromUserXML(beldarel_node);
					}
				}

				// set condition states
				if (!IsHandedIn)
				{
					// Condition states are restored only while the quest is not handed in; an
					// unknown condition key is logged and skipped.
					IEnumerable<XMLNode> condition_nodes = userDoc.GetNodesOfType("cond");
					foreach (XMLNode condition_node in condition_nodes)
					{
						string key = condition_node.GetString(KeyAttrName);
						QuestCondition qcond = conditions.FirstOrDefault(c => c.key == key);
						if (qcond != null)
						{
							qcond.FromUserXML(condition_node);
						}
						else
						{
							Debug.LogError("Trying to set condition: " + key + " where none exists");
						}
					}
				}

				// Set only when DETAILS was present and produced a document.
				userDataLoaded = true;
			}
		}

		public SFSObject ToDefinitionSFSObject()
		{
			SFSObject sfsQuest = new SFSObject();
			sfsQuest.PutUtfString("questKey", QuestKey);
			sfsQuest.PutUtfString(SideQuestTypeAttrName, QuestType.ToString());
			sfsQuest.PutUtfString("questSubtype", questSubtype.ToString());
			sfsQuest.PutUtfString("name", name);
			sfsQuest.PutBool(IsActiveAttrName, IsActive);
			sfsQuest.PutBool(PriorityAttrName, Priority);
			sfsQuest.PutUtfString(EpisodeReqAttrName, EpisodeReq.ToString());

			// The prerequisite arrays are added only when at least one prerequisite exists. Each
			// prerequisite goes into the array for its runtime type, and one that matches none of
			// the three types is left out.
			if (prerequisites != null && prerequisites.Count > 0)
			{
				SFSArray q_sfsArray = new SFSArray();
				SFSArray l_sfsArray = new SFSArray();
				SFSArray i_sfsArray = new SFSArray();

				foreach (BaseQuestPrerequisite prerequisite in prerequisites)
				{
					if (prerequisite is QuestPrerequisite)
					{
						q_sfsArray.AddSFSObject(prerequisite.ToDefinitionSFSObject());
					}

					if (prerequisite is LevelPrerequisite)
					{
						l_sfsArray.AddSFSObject(prerequisite.ToDefinitionSFSObject());
					}

					if (prerequisite is ItemPrerequisite)
					{
						i_sfsArray.AddSFSObject(prerequisite.ToDefinitionSFSObject());
					}
				}

				sfsQuest.PutSFSArray("prerequisiteQuests", q_sfsArray);
				sfsQuest.PutSFSArray("prerequisiteLevels", l_sfsArray);
				sfsQuest.PutSFSArray("prerequisiteItems", i_sfsArray);
			}

			sfsQuest.PutUtfStringOrArray("definition", ToDefinitionXML());

			return sfsQuest;
		}

		public void FromDefinitionSFSObject(ISFSObject sfsQuest)
		{
			key = sfsQuest.GetUtfString("KEY");
			// An empty TYPE gives QuestType.NONE; any other string goes through QuestType's
			// explicit conversion from string.
			QuestType = String.IsNullOrEmpty(sfsQuest.GetUtfString("TYPE")) ? QuestSystem.QuestType.NONE : (QuestType)sfsQuest.GetUtfString("TYPE");
			name = sfsQuest.GetUtfString("NAME");
			IsActive = sfsQuest.GetBool(IsActiveAttrName);
			Priority = sfsQuest.GetBool(PriorityAttrName);
			questSubtype = String.IsNullOrEmpty(sfsQuest.GetUtfString("SUBTYPE")) ? QuestSubtype.Mission : sfsQuest.GetUtfString("SUBTYPE").ParseEnum<QuestSubtype>();

			string xml = sfsQuest.GetUtfStringOrArray("DEFINITION");
			XMLNode doc = String.IsNullOrEmpty(xml) ? null : XMLNodeHandler.convert(xml);
			if (doc != null)
			{
				// A missing or non-numeric showOnJobBoard leaves the value at 0, which is None;
				// any integer that parses is cast as it is.
				int iOnJobBoard = 0;
				Int32.TryParse(doc.GetString(SideQuestShowOnJobBoardAttrName), out iOnJobBoard);
				SideQuestShowOnJobBoard = (SideQuestJobBoardLocation)iOnJobBoard;

				try
				{
					// GetInteger's result is read through .Value, so a missing attribute throws,
					// and the catch then falls back to None.
					EpisodeReq = (EpisodeCode)doc.GetInteger(EpisodeReqAttrName).Value;
				}
				catch (Exception)
				{
					EpisodeReq = EpisodeCode.None;
				}

				CategoryIconType categoryIcon;
				// CategoryIcon keeps its current value when catIcon is absent or is not a member
				// name.
				if (doc.TryGetEnumAttributeValue<CategoryIconType>(CategoryIconAttrName, out categoryIcon))
				{
					CategoryIcon = categoryIcon;
				}

				FirstTaskKey = doc.GetString(FirstTaskKeyAttrName);
				Description = doc.GetTextNode(DescriptionTextNodeName);
				InitialText = doc.GetTextNode(InitialTextNodeName);
				CompleteText = doc.GetTextNode(CompleteTextNodeName);
				GiverText = doc.GetTextNode(GiverTextNodeName);
				QuestionText = doc.GetTextNode(QuestionTextNodeName);
				GiverKey = doc.GetAttribute(GiverKeyAttrName);
				OnStartCommands = doc.GetTextNode(OnStartCommandsTextNodeName);
				OnCompleteCommands = doc.GetTextNode(OnCompleteCommandsTextNodeName);
				UnlockableRAChapterKey = doc.GetString(UnlockRAChapterAttrName);
				PrerequisiteConditions = doc.GetTextNode(PrerequisiteConditionsNodeName);

				// Variables are added with Add, so a repeated var key, or loading twice into the
				// same quest, throws. The lists and maps below are also appended to and never
				// cleared.
				foreach (XMLNode node in doc.GetNodesOfType(VariableNodeName))
				{
					Variables.Add(node.GetString(KeyAttrName), node.GetString(ValueAttrName));
				}

				IEnumerable<XMLNode> task_node_list = doc.GetNodesOfType("task");
				foreach (XMLNode task_node in task_node_list)
				{
					QuestTask task = new QuestTask();
					task.FromXML(task_node);
					tasks.Add(task);
				}

				// Graphs are stored in npcDialogue by the same key rule as AddDialogue. Every
				// graph, including ITM_ ones, is also passed to QuestManager.CacheDialogue.
				IEnumerable<XMLNode> dialogue_node_list = doc.GetNodesOfType("beldarel");
				foreach (XMLNode dialogue_node in dialogue_node_list)
				{
					ExecutionGraph dialogue = new ExecutionGraph();
					dialogue.FromXML(dialogue_node);
					if (!String.IsNullOrEmpty(dialogue.npcKey))
					{
						string sName = dialogue.name;
						if (!sName.StartsWith("ITM_"))
						{
							sName = dialogue.npcKey;
						}

						if (npcDialogue.ContainsKey(dialogue.npcKey))
						{
							if (!npcDialogue[dialogue.npcKey].ContainsKey(sName))
								npcDialogue[dialogue.npcKey].Add(sName, dialogue);
						}
						else
						{
							npcDialogue.Add(dialogue.npcKey, new Dictionary<string, ExecutionGraph> { { sName, dialogue } });
						}
					}

					if (!dialogue.name.StartsWith("ITM_"))
					{
						allDialogue.Add(dialogue.graphKey, dialogue);
					}
					QuestManager.Instance.CacheDialogue(dialogue.graphKey, dialogue);
				}

				// Only the first package node becomes the rewards.
				rewards = Package.FromXml(doc.GetFirstNodeOfType("package"));

				IEnumerable<XMLNode> prereq_node_list = doc.GetNodesOfType("prereq");
				foreach (XMLNode prereq_node in prereq_node_list)
				{
					BaseQuestPrerequisite prerequisite = BaseQuestPrerequisite.CreateFromDefinitionXML(prereq_node);
					if (prerequisite != null)
					{
						prerequisites.Add(prerequisite);
					}
				}
				// When there are several level prerequisites, the last one's CharLevelId wins.
				foreach (LevelPrerequisite levelPrereq in prerequisites.OfType<LevelPrerequisite>())
				{
					this.level = levelPrereq.CharLevelId;
				}

				IEnumerable<XMLNode> cond_node_list = doc.GetNodesOfType("cond");
				foreach (XMLNode cond_node in cond_node_list)
				{
					// The factory can return null for a node; such nodes are dropped.
					QuestCondition newCondition = QuestCondition.CreateFromXML(cond_node);
					if (newCondition != null)
					{
						conditions.Add(newCondition);
					}
				}

				defnLoaded = true;
			}
		}

		/// <summary>
		/// A null or empty key returns null without searching; otherwise this returns the first
		/// task whose key is equal to it (ordinal compare), or null.
		/// </summary>
		public QuestTask FindTask(string key)
		{
			if (String.IsNullOrEmpty(key))
			{
				return null;
			}

			return tasks.FirstOrDefault(q => q.key.Equals(key));
		}

		/// <summary>
		/// Adds or overwrites the variable, asks QuestManager to update this quest, then sends a
		/// QuestVarUpdated event with the variable name as Key and the new value under the "value"
		/// parameter.
		/// </summary>
		public void UpdateVariable(string variableKey, string value)
		{
			if (Variables.ContainsKey(variableKey))
			{
				// Update
				Variables[variableKey] = value;
			}
			else
			{
				// Add
				Variables.Add(variableKey, value);
			}

			QuestManager.Instance.UpdateQuest(this);

			var everyQuestGoesHereEvent = new QuestEvent("QuestVarUpdated", null);
			everyQuestGoesHereEvent.Key = variableKey;
			everyQuestGoesHereEvent.parameters[ValueAttrName] = value;
			QuestManager.Instance.ProcessEvent(everyQuestGoesHereEvent);
		}

		/// <summary>
		/// A missing variable is created with value as given, without parsing. An existing one is
		/// summed as integers, and text that does not parse counts as 0: "5" plus "3" stores "8",
		/// and "abc" plus "3" stores "3". The event carries the amount added, not the new total.
		/// </summary>
		public void AddToVariable(string variableKey, string value)
		{
			if (!Variables.ContainsKey(variableKey))
			{
				// Add
				Variables.Add(variableKey, value);
			}
			else
			{
				// Update
				int previousState = 0;
				Int32.TryParse(Variables[variableKey], out previousState);
				int amountToAdd = 0;
				Int32.TryParse(value, out amountToAdd);
				int newState = previousState + amountToAdd;
				Variables[variableKey] = newState.ToString();
			}

			QuestManager.Instance.UpdateQuest(this);

			var everyQuestGoesHereEvent = new QuestEvent("QuestVarUpdated", null);
			everyQuestGoesHereEvent.Key = variableKey;
			everyQuestGoesHereEvent.parameters[ValueAttrName] = value;
			QuestManager.Instance.ProcessEvent(everyQuestGoesHereEvent);
		}

		/// <summary>
		/// A missing key is tolerated; the quest update and the QuestVarRemoved event are sent
		/// either way.
		/// </summary>
		public void RemoveVariable (string variableKey)
		{
			if (Variables.ContainsKey(variableKey))
			{
				Variables.Remove(variableKey);
			}

			QuestManager.Instance.UpdateQuest(this);

			var everyQuestGoesHereEvent = new QuestEvent("QuestVarRemoved", null);
			everyQuestGoesHereEvent.Key = variableKey;
			QuestManager.Instance.ProcessEvent(everyQuestGoesHereEvent);
		}

		public UpdateStatus ToShowStatus
		{ 
			get { return toShowStatus; }
			set { toShowStatus = value; }
		}

		/// <summary>
		/// Advancing waits until the panel manager reports it is empty only when a callback is
		/// given and the side-quest complete panel is showing. With a null callback, advancing
		/// starts at once even if the panel is open.
		/// </summary>
		public void MoveToNextTaskAsync(Action onComplete)
		{
			// waits for a side quest completion panel to close first, if the panel is showing
			if (onComplete != null && UIGamePanelManager.Instance != null  
			    && UIGamePanelManager.Instance.IsPanelShowing<UISideQuestCompletePanel>())
			{
                // Declared before it is assigned so the lambda can refer to itself when it
                // unsubscribes.
                Action<UIGamePanelManager> onEmpty = default(Action<UIGamePanelManager>);
                onEmpty = (ui) =>
                {
                    QuestManager.Instance.StartCoroutine(MoveToNextTaskCoroutine(() =>
                    {
                        // Unsubscribes only after the coroutine finishes, so the handler stays
                        // subscribed while the task chain advances.
                        UIGamePanelManager.Instance.OnEmpty.Unsubscribe(onEmpty);
                        if (onComplete != null)
                            onComplete();
                    }));
                };
                UIGamePanelManager.Instance.OnEmpty.Subscribe(onEmpty);	
			}
			else
			{
				QuestManager.Instance.StartCoroutine(MoveToNextTaskCoroutine(onComplete));
			}
		}

		/// <summary>
		/// A main quest re-checks its current task, or, when there is no current task and there are
		/// tasks to run, starts the chain and calls back only after UpdateQuest. A side quest
		/// checks its conditions in order, stops at the first unmet one, and completes when all are
		/// met, which is also the case when it has no conditions. Other types just call back.
		/// </summary>
		public void CheckQuestAsync(Action onComplete)
		{
			// check that if this quest is completed
			if (IsCompleted)
			{
				if (onComplete != null)
					onComplete();
				return;
			}

			// Cleared only on the branch that hands onComplete to MoveToNextTaskAsync, so the
			// callback runs exactly once on every path.
			bool processFinish = true;
			if ( QuestType == QuestType.MAIN)
			{
				if (CurrentTask != null)
				{
					CurrentTask.CheckCompletion();
				}
                else if (!IsEndEpisodeQuest && !IsCompleted)
				{
					MoveToNextTaskAsync(() =>
					{
						QuestManager.Instance.UpdateQuest(this);
						if (onComplete != null)
							onComplete();
					});
					processFinish = false;
				}
			}
			else if (QuestType == QuestType.SIDE)
			{
				bool conditionsMet = true;
				foreach (QuestCondition cond in conditions)
				{
					cond.Check();
					if (!cond.IsMet)
					{
						conditionsMet = false;
						break;
					}
				}
				if (conditionsMet)
				{
					CheckQuestCompletion();
				}
			}

			if (processFinish)
			{
				if (onComplete != null)
					onComplete();
			}
		}

		/// <summary>
		/// Events are handled only while the status is S. Variables are updated by the special
		/// events first, then a finished current task advances the chain, then side-quest
		/// conditions are checked. Each step records its results in qer.
		/// </summary>
		public void ProcessEvent(QuestEvent qe, QuestEventResult qer)
		{
			if (!CanProcessEvents())
			{
				return;
			}

			Log.TrackInfo("QuestTask", "Processing quest event on quest [" + QuestKey + "]: " + qe);

			ProcessSpecialEvents(qe, qer);

			if (ProcessCurrentTask(qe, qer))
			{
				MoveToNextTaskAsync(null);
			}

			if (ProcessConditions(qe, qer))
			{
				CheckQuestAsync(null);
			}
		}

		/// <summary>
		/// Sets status S and points at FirstTaskKey without starting that task or running the
		/// on-start commands, then notifies QuestManager.
		/// </summary>
		public void Debug_Reset()
		{
			_status = QuestStatus.S;
			userTasks.Clear();
			Variables.Clear();
			_currentTaskKey = FirstTaskKey;
			QuestManager.Instance.UpdateQuest(this);
		}

		/// <summary>
		/// Marks the quest started and runs its on-start commands, calling back when they report
		/// done. The first task starts only when MoveToNextTask later runs with no current task.
		/// </summary>
		public void InitAsync(Action onComplete)
		{
			QuestManager.Instance.StartCoroutine(InitCoroutine(onComplete));
		}

		/// <summary>
		/// The current task's dialogue for this NPC takes precedence over quest-level dialogue.
		/// Both use the NPC name as the inner key, which is how non-ITM_ graphs are stored.
		/// </summary>
		public ExecutionGraph FindNPCDialogue(string npcName)
		{
			if (HasNpcTaskDialogue(npcName))
				return CurrentTask.npcDialogue[npcName][npcName];
			
			if (npcDialogue.ContainsKey(npcName) && npcDialogue[npcName].ContainsKey(npcName))
				return npcDialogue[npcName][npcName];
			
			return null;
		}

		/// <summary>
		/// Same precedence as FindNPCDialogue, but the inner key is the item key, which matches
		/// graphs stored under their own ITM_ name.
		/// </summary>
		public ExecutionGraph FindNPCItemDialogue(string npcName, string itemKey)
		{
			if (HasNpcTaskItemDialogue(npcName, itemKey))
				return CurrentTask.npcDialogue[npcName][itemKey];
			
			if (npcDialogue.ContainsKey(npcName) && npcDialogue[npcName].ContainsKey(itemKey))
				return npcDialogue[npcName][itemKey];
			
			return null;
		}

		public bool HasNpcTaskDialogue(string npcName)
		{
			return CurrentTask != null && CurrentTask.npcDialogue.ContainsKey(npcName) && CurrentTask.npcDialogue[npcName].ContainsKey(npcName);
		}

		public bool HasNpcTaskItemDialogue(string npcName, string itemKey)
		{
			return CurrentTask != null && CurrentTask.npcDialogue.ContainsKey(npcName) && CurrentTask.npcDialogue[npcName].ContainsKey(itemKey);
		}

		/// <summary>
		/// Does nothing for a handed-in quest. Otherwise it completes and advances each current
		/// task until none is left, then sets status C and shows it as Completed.
		/// </summary>
		public void Debug_SetCompleted(bool completed)
		{
			if (IsHandedIn)
				return;

			while (CurrentTask != null)
			{
				CurrentTask.SetCompleted(true);
				MoveToNextTaskAsync(null);
			}
			_status = QuestStatus.C;
			toShowStatus = UpdateStatus.Completed;
		}

		/// <summary>
		/// Hands the quest in and grants its rewards.
		/// </summary>
		/// <returns><c>true</c>, if in worked, <c>false</c> otherwise.</returns>
		public bool HandIn(bool silent = false)
		{
			// Returns false unless the status is exactly C. Status H is set at once, before any
			// reward or server work, so a second call returns false while the hand-in coroutine is
			// still running.
			if (IsHandedIn || !IsCompleted)
				return false;

			_status = QuestStatus.H;

			// store this as previous quest key for UIGamePanel
			QuestManager.Instance.PreviousMainQuestKey = key; 
			
			QuestManager.Instance.StartCoroutine(HandInCoroutine(silent));

			return true;
		}

		/// <summary>
		/// Does nothing when the quest is already completed or handed in, so calling it again keeps
		/// the status and showStatus as they are.
		/// </summary>
		public void CheckQuestCompletion()
		{
			if (IsCompleted)
				return;

			_status = QuestStatus.C;
			ToShowStatus = UpdateStatus.Completed;
		}

		/// <summary>
		/// The quest is locked when LockedState holds a non-None episode code that the player does
		/// not own; for example, "3" stays locked until PermissionManager reports code 3. A
		/// non-numeric value makes int.Parse throw.
		/// </summary>
		public bool CheckIsLocked()
		{
			string onKeysStr;
			EpisodeCode lockedByEpisode = EpisodeCode.None;
			if (Variables.TryGetValue(LockedQuestVarName, out onKeysStr) && !string.IsNullOrEmpty(onKeysStr))
			{
				lockedByEpisode = (EpisodeCode)int.Parse(onKeysStr);
			}

			return (lockedByEpisode != EpisodeCode.None && !Singleton<PermissionManager>.Instance.HasEpisode(lockedByEpisode));
		}

		/// <summary>
		/// Locking stores the integer code of QuestManager's next episode. Both branches go through
		/// UpdateVariable or RemoveVariable, so each triggers a quest update and a variable event.
		/// </summary>
		public void Lock(bool lockState)
		{
			if (lockState)
			{
				UpdateVariable(LockedQuestVarName, ((int)QuestManager.Instance.NextEpisode.Code).ToString());
			}
			else
			{
				RemoveVariable(LockedQuestVarName);
			}
		}

		/// <summary>
		/// Returns the giver's opening line, the on-start and on-complete commands indented four
		/// spaces with one per line, the condition scripts, then the giver's completion line. A
		/// main quest without tasks returns only "No tasks".
		/// </summary>
		public string ToFriendlyString()
		{
			if (QuestType == QuestType.MAIN && tasks.Count <= 0)
			{
				return string.Format("No tasks");
			}

			var sb = new StringBuilder();
			sb.AppendFormat("{0}: \"{1}\"\n", GiverKey, InitialText);
			bool hasOnStartCommands = !string.IsNullOrEmpty(OnStartCommands);
			bool hasOnCompleteCommands = !string.IsNullOrEmpty(OnCompleteCommands);
			bool hasConditions = conditions.Count > 0;
			if (hasOnStartCommands)
			{
				sb.Append("\nOn start...\n");
				foreach (string cmd in StringUtil.SplitStringByNewlines(OnStartCommands))
				{
					sb.AppendFormat("    {0}\n", cmd);
				}
			}
			if (hasOnCompleteCommands)
			{
				sb.Append("\nOn complete...\n");
				foreach (string cmd in StringUtil.SplitStringByNewlines(OnCompleteCommands))
				{
					sb.AppendFormat("    {0}\n", cmd);
				}
			}
			if (hasConditions)
			{
				sb.Append("\nComplete conditions...\n");
				foreach (QuestCondition cond in conditions)
				{
					sb.AppendFormat("    {0}\n", cond.script);
				}
			}
			sb.AppendFormat("\n{0}: \"{1}\"\n", GiverKey, CompleteText);
			return sb.ToString();
		}

		/// <summary>
		/// Runs the sub coroutine through StartSafeCoroutine and calls onComplete after it ends.
		/// </summary>
		private IEnumerator InitCoroutine(Action onComplete)
		{
			yield return QuestManager.Instance.StartSafeCoroutine(InitSubCoroutine()).coroutine;

			if (onComplete != null)
				onComplete();
		}

		private IEnumerator InitSubCoroutine()
		{
			_status = QuestStatus.S;

			// execute on start commands
			if (!string.IsNullOrEmpty(OnStartCommands))
			{
				// ExecuteCommands reports completion only through its callback, so this flag is
				// polled once per frame. The same pattern waits for tasks, hand-in commands and
				// the next main quest below.
				bool isBusy = true;
				CommandManager.Instance.ExecuteCommands(OnStartCommands, () => isBusy = false);
				while (isBusy)
				{
					yield return null;
				}
			}
		}

		/// <summary>
		/// A null task only calls back. Otherwise userTasks records CurrentTask rather than the
		/// task argument, so callers must set _currentTaskKey to this task first, as both calls in
		/// MoveToNextTaskSubCoroutine do.
		/// </summary>
		private void StartTaskAsync(QuestTask task, Action onComplete)
		{
			if (task == null)
			{
				if (onComplete != null)
					onComplete();
				
				return;
			}

			userTasks.Add(CurrentTask);
			toShowStatus = UpdateStatus.NewTask;
			if (QuestManager.Instance.onQuestTaskStart != null)
			{
				QuestManager.Instance.onQuestTaskStart(this, task);
			}
			task.StartAsync(onComplete);
		}

		private IEnumerator MoveToNextTaskCoroutine(Action onComplete)
		{
			yield return QuestManager.Instance.StartSafeCoroutine(MoveToNextTaskSubCoroutine()).coroutine;

			if (onComplete != null)
				onComplete();
		}

		/// <summary>
		/// With no current task on an incomplete quest, the chain starts at FirstTaskKey. It then
		/// keeps advancing while the current task checks as complete: the next key is read, the old
		/// task is completed and reported, and the next task is started and awaited. Example: for
		/// tasks A then B with only A done, A completes and B starts; B then checks as incomplete
		/// and the loop stops with B current.
		/// </summary>
		private IEnumerator MoveToNextTaskSubCoroutine()
		{
			Debug.Log("MoveToNextTask has been called. Current task ["+_currentTaskKey+"]");
			if (_currentTaskKey == null && !IsCompleted)
			{
				// start the first task
				_currentTaskKey = FirstTaskKey;
				bool isBusy = true;
				StartTaskAsync(CurrentTask, () => isBusy = false);
				while (isBusy)
				{
					yield return null;
				}
			}

			while (_currentTaskKey != null)
			{
				CurrentTask.CheckCompletion();
				if (!CurrentTask.IsCompleted)
					break;

				QuestTask taskToComplete = CurrentTask;
				Debug.Log("MoveToNextTask has been called - key current sits as "+key);
				_currentTaskKey = CurrentTask.GetNextTaskKey();
				taskToComplete.Complete();
				if (QuestManager.Instance.onQuestTaskComplete != null)
				{
					QuestManager.Instance.onQuestTaskComplete(this, taskToComplete);
				}

				if (_currentTaskKey != null)
				{
					bool isBusy = true;
					StartTaskAsync(CurrentTask, () => isBusy = false);
					while (isBusy)
					{
						yield return null;
					}
				}
			}

			// A null key here means the chain has run out, or FirstTaskKey was null, and that is
			// what marks the quest completed.
			if (_currentTaskKey == null)
			{
				_status = QuestStatus.C;
				toShowStatus = UpdateStatus.Completed;
			}
		}

		/// <summary>
		/// Opens a HandIn transaction, grants rewards and removes the quest from activeQuests,
		/// logging any exception so the rest still runs. It then runs the on-complete commands,
		/// unlocks the chapter, ends the transaction and waits for its callback. After that come
		/// the type-specific follow-ups, and finally the completion panel is shown or, when silent,
		/// the HUD icons are refreshed.
		/// </summary>
		private IEnumerator HandInCoroutine(bool silent)
		{
			bool waitingForTransaction = true;
			Singleton<RequestManager>.Instance.UserTransactionStack.Start(Singleton<GameCore>.Instance.SmartFox, "HandIn", () => { waitingForTransaction = false; });

			try
			{
				// Give the player rewards!
				Item.ItemManager.Instance.AddPackage(rewards);
				if (QuestManager.Instance.onQuestHandin != null)
				{
					QuestManager.Instance.onQuestHandin(this);
				}

				if (QuestManager.Instance.activeQuests.Contains(this))
				{
					QuestManager.Instance.activeQuests.Remove(this);
				}

				// send update for this characters overall state, so that it is properly updated
				QuestManager.Instance.UpdateQuest(this);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			
			// execute on complete commands
			bool isBusy = false;
			if (!string.IsNullOrEmpty(OnCompleteCommands))
			{
				isBusy = true;
				CommandManager.Instance.ExecuteCommands(OnCompleteCommands, () => isBusy = false);
				while (isBusy)
				{
					yield return null;
				}
				// A short pause after the commands, added only when there were commands to run.
				yield return new WaitForSeconds(0.3f);
			}

			// Unlock the RA chapter
			UnlockRAChapter();
			
			// end the transaction so the final message gets sent
			Singleton<RequestManager>.Instance.UserTransactionStack.End("HandIn");

			// waiting for the transaction to complete before we initiate further events
			while (waitingForTransaction) 
			{
				yield return null;
			}
			
			yield return QuestManager.Instance.StartSafeCoroutine(HandInSubCoroutine()).coroutine;
			
			// show completion panel
			if (!silent)
			{
				UIGamePanelManager.Instance.Show<UISideQuestCompletePanel>(true).Initialise(this);
				QuestManager.Instance.OfferCharacterSidequest(true);
			}
			else
			{
				UIGamePanelManager.Instance.TheHUD.UIQuestIcons.PopulateSideQuests();
			}
			
			//display chat
			if (UIChatBox.instance != null)
			{
				UIChatBox.ProcessStaticChatSpeech("Quest Completed - " + name, UIChatBox.ChatMessageType.combat_miss);
			}
		}
		
		/// <summary>
		/// A main quest waits for GoToNextMainQuest's callback. A side quest clears and precaches
		/// the giver's next character quest without waiting. Other types do nothing.
		/// </summary>
		private IEnumerator HandInSubCoroutine()
		{
			bool isBusy = false;
			if (QuestType == QuestType.MAIN)
			{
				// Check to see if the next quest is available to the user based on episode requirement
				isBusy = true;
				QuestManager.Instance.GoToNextMainQuest((bool questFound) => isBusy = false);
				while (isBusy)
				{
					yield return null;
				}
			}
			else if (QuestType == QuestType.SIDE)
			{
				// Prepare the giver's next character quest
				QuestManager.Instance.ClearNextCharacterQuest(GiverKey, QuestKey);
				QuestManager.Instance.PrecacheNextCharacterQuest(GiverKey, false);
			}
		}

		/// <summary>
		/// True only for status S: accepted but not yet completed.
		/// </summary>
		private bool CanProcessEvents()
		{
			return IsAccepted && !IsCompleted;
		}

		/// <summary>
		/// Only variables that already exist are changed; none are created here. PropChangeState
		/// copies the state parameter into the variable named by qe.Path, and AddToQuestVar adds to
		/// it as an integer. GraphComplete only marks dirty when the graph belongs to this quest or
		/// to its current task.
		/// </summary>
		private void ProcessSpecialEvents(QuestEvent qe, QuestEventResult qer)
		{
			if (qe.Type == "PropChangeState")
			{
				// Update variable locally
				if (this.Variables.ContainsKey(qe.Path))
				{
					this.Variables[qe.Path] = (string)qe.parameters["state"];
					qer.dirty = true;
				}
			}

			if (qe.Type == "AddToQuestVar")
			{
				// Update variable locally
				if (this.Variables.ContainsKey(qe.Path))
				{
					int current;
					Int32.TryParse(this.Variables[qe.Path], out current);
					// The amount parameter is unboxed with (int), so it must be a boxed int. A
					// current value that does not parse counts as 0; for example, "4" plus 2
					// stores "6".
					int newAmount = current + (int)qe.parameters["amount"];
					this.Variables[qe.Path] = "" + newAmount;
					qer.dirty = true;
				}
			}

			if (qe.Type == "GraphComplete")
			{
				if (allDialogue.ContainsKey(qe.Key))
				{
					qer.dirty = true;
				}
				if (CurrentTask != null && CurrentTask.allDialogue.ContainsKey(qe.Key))
				{
					qer.dirty = true;
				}
			}
		}

		/// <returns>True if task has been completed</returns>
		private bool ProcessCurrentTask(QuestEvent qe, QuestEventResult qer)
		{
			// Returns true only when the task reports completion through qer.taskCompleted, which
			// then tells ProcessEvent to advance the chain.
			if (_currentTaskKey == null)
			{
				return false;
			}

			CurrentTask.ProcessEvent(qe, qer);
			if (qer != null && qer.taskCompleted)
			{
				qer.questCompleted = this.IsCompleted;
				qer.dirty = true;
				return true;
			}
			return false;
		}

		/// <returns>True if any conditions have been updated</returns>
		private bool ProcessConditions(QuestEvent qe, QuestEventResult qer)
		{
			// Only side quests have their conditions evaluated. The result is qer.dirty, which may
			// already be true from the special events or the task step, so true does not prove
			// that a condition changed.
			if (QuestType != QuestType.SIDE)
			{
				return false;
			}

			foreach (QuestCondition cond in conditions)
			{
				bool before = cond.IsMet;
				cond.ProcessEvent(qe, qer);
				if (before != cond.IsMet)
				{
					qer.dirty = true;
				}
			}
			return qer.dirty;
		}

		/// <summary>
		/// Returns false without sending a request when no chapter key is set. Otherwise it returns
		/// the request utility's result and only logs the later success or failure; HandInCoroutine
		/// ignores the return value.
		/// </summary>
		private bool UnlockRAChapter()
		{
			if (string.IsNullOrEmpty(UnlockableRAChapterKey))
				return false;

			// Actually unlock something for the user to unlock
			bool result = TAExtensionRequestUtility.UnlockRAChapter(Singleton<GameCore>.Instance.SmartFox, 
				(r) => Debug.Log("Unlock RA chapter \"" + UnlockableRAChapterKey + "\": " + (r? "success" : "fail")),
				UnlockableRAChapterKey);

			return result;
		}
	}
}
