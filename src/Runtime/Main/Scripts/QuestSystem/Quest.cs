/*
 * Holds one step of a quest and moves it through loading, play and saving. FromXML builds the
 * task's definition: descriptions, start and completion command scripts, dialogue graphs, exits
 * and conditions. FromUserXML then lays saved progress over that definition by matching condition
 * keys and graph keys, so the definition must be loaded first. At runtime, StartAsync resets the
 * conditions and runs the start script, and ProcessEvent passes events to the conditions and
 * reports completion through the shared QuestEventResult. Complete runs the completion script, and
 * GetNextTaskKey picks the exit. ToXML and ToUserXML write the same two layers back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeldaRel;
using UnityEngine;

namespace QuestSystem
{
    public class QuestRoomData
    {
        public string RoomKey { get; set; }
        public bool IsUnique { get; set; }
    }


    [Serializable]
    public class QuestTask
    {
        public List<QuestCondition> conditions = new List<QuestCondition>(0);
        public List<Reward> rewards = new List<Reward>(0);

        public string name;
        public string text;
        public string key;
        public string npcKey;
        public ExecutionGraph initDialogue { get; set; }

        /// <summary>
        /// The outer key is an NPC key. The inner key is the NPC key itself for regular graphs and
        /// the graph's own name for ITM_ graphs, so each NPC holds at most one regular graph plus
        /// any number of ITM_ ones. When keys collide, the first graph added wins.
        /// </summary>
        public Dictionary<string, Dictionary<string, ExecutionGraph>> npcDialogue =
            new Dictionary<string, Dictionary<string, ExecutionGraph>>(0);

        /// <summary>
        /// Keyed by graphKey and holds only graphs whose names do not start with ITM_.
        /// Dictionary.Add throws if the same graphKey is added twice.
        /// </summary>
        public Dictionary<string, ExecutionGraph> allDialogue = new Dictionary<string, ExecutionGraph>(0);

        /// <summary>
        /// These flags are left out of serialization and are saved instead through ToUserXML and
        /// read back through FromUserXML.
        /// </summary>
        [NonSerialized] private bool _isCompleted;
        [NonSerialized] private bool _handedIn;

        //OnStart
        public string OnStartCommands { get; set; }

        private const string OnStartCommandsTextNodeName = "onStart";


        //OnComplete
        public string OnCompleteCommands { get; set; }

        private const string OnCompleteCommandsTextNodeName = "onComplete";

        public List<Exit> Exits = new List<Exit>();
        public List<QuestTaskDescription> Descriptions = new List<QuestTaskDescription>();

        public string IdentString
        {
            get { return savedIdent; }
        }

        /// <summary>
        /// The identifier's serialized form, in "N" format: 32 hex digits with no hyphens. _ident
        /// is the parsed copy, rebuilt on demand by Ident.
        /// </summary>
        [SerializeField] private string savedIdent = string.Empty;
        [NonSerialized] private Guid _ident = Guid.Empty;

        public Guid Ident
        {
            get
            {
                // Parses only when no parsed value is cached and a saved string exists. If parsing
                // fails, savedIdent is rewritten as the "N" form of Guid.Empty, which later reads
                // parse back to Guid.Empty without error.
                if (_ident == Guid.Empty && !string.IsNullOrEmpty(savedIdent))
                {
                    try
                    {
                        _ident = new Guid(savedIdent);
                    }
                    catch
                    {
                        _ident = Guid.Empty;
                        savedIdent = _ident.ToString("N");
                    }
                }

                return _ident;
            }
        }


        /// <summary>
        /// Each new task gets a fresh GUID and keeps its string form in savedIdent.
        /// </summary>
        public QuestTask()
        {
            _ident = Guid.NewGuid();
            savedIdent = _ident.ToString("N");
        }

        public void CheckCompletion()
        {
            // Completion latches: once it is true, this method does nothing. Only StartAsync,
            // SetCompleted(false) or FromUserXML clear it.
            if (_isCompleted)
                return;

            Log.TrackInfo("QuestTask", "Checking completion of quest task [" + key + "]");

            _isCompleted = true;

            foreach (QuestCondition condition in conditions)
            {
                // A condition counts as done if Check() passes now or IsMet was already recorded;
                // IsMet is read only when Check() fails. The loop never breaks, so every condition
                // is checked. A task with no conditions completes at once.
                if (!condition.Check() && !condition.IsMet)
                    _isCompleted = false;
            }

            Log.TrackInfo("QuestTask", "Quest task [" + key + "] completion: " + _isCompleted);
        }

        public bool IsCompleted
        {
            get { return _isCompleted; }
        }

        public bool IsHandedIn
        {
            get { return _handedIn; }
        }

        /// <summary>
        /// If a room transition is under way, the start script is deferred to the next entry into
        /// an explorable room. Otherwise it runs immediately. Either way, onComplete is handed on
        /// to run once the commands finish.
        /// </summary>
        public void StartAsync(Action onComplete)
        {
            _isCompleted = false;
            conditions.ForEach(c => c.Reset());

            if (Transition.TransitionManager.IsTransitioning)
                Transition.TransitionManager.OnNextEnterExplorableRoom.Subscribe(
                    data => { ExecuteOnStartCommands(onComplete); }
                );
            else
                ExecuteOnStartCommands(onComplete);
        }

        private void ExecuteOnStartCommands(Action onComplete)
        {
            // With no start script, the callback runs synchronously. A null callback is allowed.
            if (string.IsNullOrEmpty(OnStartCommands))
            {
                if (onComplete != null) onComplete();

                return;
            }

            CommandManager.Instance.ExecuteCommands(OnStartCommands, onComplete);
        }

        /// <summary>
        /// qer.dirty is set when any condition's IsMet changes. If the caller passes a result that
        /// is already dirty, completion is rechecked anyway. Example: with two conditions where the
        /// event meets only the first, dirty becomes true, CheckCompletion finds the second unmet,
        /// and taskCompleted stays unchanged.
        /// </summary>
        public void ProcessEvent(QuestEvent qe, QuestEventResult qer)
        {
            foreach (QuestCondition condition in conditions)
            {
                bool wasMet = condition.IsMet;

                condition.ProcessEvent(qe, qer);

                if (wasMet != condition.IsMet)
                    qer.dirty = true;
            }

            if (qer.dirty)
            {
                CheckCompletion();

                if (_isCompleted)
                {
                    qer.dirty = true;
                    qer.taskCompleted = true;
                }
            }
        }

        /// <summary>
        /// Runs the completion script with no callback and does not touch _isCompleted or
        /// _handedIn.
        /// </summary>
        public void Complete()
        {
            Debug.Log("OnCompleteCommands register as " + OnCompleteCommands);
            if (!string.IsNullOrEmpty(OnCompleteCommands))
            {
                CommandManager.Instance.ExecuteCommands(OnCompleteCommands, null);
            }
        }

        /// <summary>
        /// Forces the task flag and the IsMet of every condition to the same value, without calling
        /// Check().
        /// </summary>
        public void SetCompleted(bool completed)
        {
            Debug.Log("Set Completed Called");
            if (completed)
            {
                _isCompleted = true;
                conditions.ForEach(c => c.IsMet = true);
            }
            else
            {
                _isCompleted = false;
                conditions.ForEach(c => c.IsMet = false);
            }
        }

        /// <summary>
        /// Exits read by FromXML carry only the next task key, and their condition lists stay
        /// empty, because ToXML writes no exit conditions.
        /// </summary>
        public class Exit
        {
            public string nextTaskKey;
            public List<QuestCondition> conditions = new List<QuestCondition>(0);
        }

        /// <summary>
        /// A new reward defaults to one unit of currency. CachedName is not serialized and starts
        /// as "-".
        /// </summary>
        [Serializable]
        public class Reward
        {
            public enum Type
            {
                Custom,
                Item,
                Currency,
                Experience,
                Attribute
            }

            public Type type = Type.Currency;
            public string ident = "";
            public int value = 1;

            [NonSerialized] public string CachedName = "-";
        }

        //   <----------Dialogue---------->

        public ExecutionGraph FindDialogue(string key)
        {
            // Searches allDialogue only, so ITM_ graphs are never found here.
            if (string.IsNullOrEmpty(key))
                return null;

            if (allDialogue.ContainsKey(key))
                return allDialogue[key];

            return null;
        }

        /// <summary>
        /// Example: with OnStartCommands "a\nb" and OnCompleteCommands "c", the result is "On
        /// start...\n    a\n    b\n\nOn complete...\n    c\n". The blank separator line appears
        /// only when both scripts exist. With neither script, the result is an empty string.
        /// </summary>
        public string ToFriendlyString()
        {
            string text = string.Empty;

            bool hasOnStartCommands = !string.IsNullOrEmpty(OnStartCommands);
            bool hasOnCompleteCommands = !string.IsNullOrEmpty(OnCompleteCommands);

            if (hasOnStartCommands)
            {
                text += "On start...\n";

                foreach (string s in StringUtil.SplitStringByNewlines(OnStartCommands))
                {
                    text += string.Format("    {0}\n", s);
                }

                if (hasOnCompleteCommands) text += "\n";
            }

            if (hasOnCompleteCommands)
            {
                text += "On complete...\n";

                foreach (string s in StringUtil.SplitStringByNewlines(OnCompleteCommands))
                {
                    text += string.Format("    {0}\n", s);
                }
            }

            return text;
        }


        /// <summary>
        /// Only one exit is allowed. A second call logs an error and drops the new exit. The passed
        /// list is stored by reference, not copied.
        /// </summary>
        public void AddNextTask(string nextTaskKey, List<QuestCondition> conditions)
        {
            if (Exits.Count > 0)
            {
                Debug.LogError("Multiple exits detected, not supported yet!");
                return;
            }


            Exit exit = new Exit();
            exit.nextTaskKey = nextTaskKey;
            exit.conditions = conditions;

            Exits.Add(exit);
        }

        //   <---------Conditionals--------->
        #region Conditionals

        public void AddCondition(QuestCondition condition)
        {
            // A missing key becomes the task key plus the current condition count. For task "t1"
            // with two conditions already added, the new one gets "t12". FromUserXML relies on
            // these keys to match saved state.
            if (condition.key == null)
                condition.key = key + conditions.Count;

            conditions.Add(condition);
        }

        #endregion

        /// <summary>
        /// Indexes a graph the same way FromXML does. An initial graph becomes initDialogue and is
        /// not indexed by NPC, but it still goes into allDialogue unless its name starts with ITM_.
        /// A repeated graphKey makes Add throw.
        /// </summary>
        public void AddDialogue(ExecutionGraph graph)
        {
            string graphName = graph.name;

            if (!graphName.StartsWith("ITM_")) allDialogue.Add(graph.graphKey, graph);

            if (graph.isInitial)
            {
                initDialogue = graph;
                return;
            }

            if (string.IsNullOrEmpty(graph.npcKey)) return;

            // Regular graphs are renamed to their NPC key, so an NPC keeps only the first regular
            // graph added. ITM_ graphs keep their names and can coexist.
            if (!graphName.StartsWith("ITM_")) graphName = graph.npcKey;

            if (npcDialogue.ContainsKey(graph.npcKey))
            {
                if (!npcDialogue[graph.npcKey].ContainsKey(graphName))
                    npcDialogue[graph.npcKey].Add(graphName, graph);
            }
            else
                npcDialogue.Add(graph.npcKey, new Dictionary<string, ExecutionGraph>
                {
                    {graphName, graph}
                });
        }

        //   <--------- !! ToXML() !! ---------->
        #region ToXml

        public XMLNode ToXML()
        {
            // Graphs starting with ITM_ are absent from allDialogue, so they are written from
            // npcDialogue instead. ITM_ graphs that are initial or have no NPC key are therefore
            // not written at all. Exits are written with only their next task key.
            XMLNode taskNode = new XMLNode("task");
            taskNode.SetAttribute("key", key);

            taskNode.SetAttribute("npc", npcKey);

            taskNode.AddTextNode("name", name);
            taskNode.AddTextNode("text", text);


            XMLNode descriptions = new XMLNode("descriptions");

            foreach (var desc in Descriptions)
            {
                descriptions.AddNode(desc.ToXml());
            }

            taskNode.AddNode(descriptions);



            if (!string.IsNullOrEmpty(OnStartCommands)) taskNode.AddTextNode(OnStartCommandsTextNodeName, OnStartCommands);

            if (!string.IsNullOrEmpty(OnCompleteCommands))
                taskNode.AddTextNode(OnCompleteCommandsTextNodeName, OnCompleteCommands);

            foreach (Exit exit in Exits)
            {
                XMLNode exitMetaNode = new XMLNode("exit");
                exitMetaNode.SetAttribute("nextTask", exit.nextTaskKey);
                taskNode.AddNode(exitMetaNode);
            }

            foreach (var graphKVP in allDialogue)
            {
                XMLNode graphNode = graphKVP.Value.ToXML();
                taskNode.AddNode(graphNode);
            }

            foreach (var dialogueKvp in npcDialogue)
            foreach (var dialogue in dialogueKvp.Value)
                if (dialogue.Value.name.StartsWith("ITM_"))
                    taskNode.AddNode(dialogue.Value.ToXML());

            foreach (QuestCondition condition in conditions)
            {
                XMLNode conditionNode = condition.ToXML();
                taskNode.AddNode(conditionNode);
            }


            return taskNode;
        }

        #endregion


        //   <----------FromXML--------->
        #region FromXml

        public void FromXML(XMLNode taskNode)
        {
            // Appends to the existing lists and dictionaries rather than replacing them, so it
            // should run on a fresh task. Loading the same graphKey twice would throw in
            // allDialogue.Add.
            key = taskNode.GetString("key");

            npcKey = taskNode.GetString("npc");


            name = taskNode.GetTextNode("name");
            text = taskNode.GetTextNode("text");


            XMLNode descriptionsNode = taskNode.GetFirstNodeOfType("descriptions");

            if (descriptionsNode != null)
            {
                foreach (XMLNode descNode in descriptionsNode.GetNodesOfType("desc"))
                {
                    QuestTaskDescription desc = QuestTaskDescription.FromXml(descNode);

                    if (desc != null)
                        Descriptions.Add(desc);
                }
            }




            OnStartCommands = taskNode.GetTextNode(OnStartCommandsTextNodeName);
            OnCompleteCommands = taskNode.GetTextNode(OnCompleteCommandsTextNodeName);



            // Each graph is indexed like in AddDialogue and also cached by graphKey in
            // QuestManager, ITM_ graphs included.
            foreach (XMLNode graphNode in taskNode.GetNodesOfType("beldarel"))
            {
                ExecutionGraph graph = new ExecutionGraph();
                graph.FromXML(graphNode);

                string graphName = graph.name;

                if (!graphName.StartsWith("ITM_")) allDialogue.Add(graph.graphKey, graph);

                if (graph.isInitial)
                {
                    initDialogue = graph;
                }
                else if (!string.IsNullOrEmpty(graph.npcKey))
                {
                    if (!graphName.StartsWith("ITM_")) graphName = graph.npcKey;

                    if (npcDialogue.ContainsKey(graph.npcKey))
                    {
                        if (!npcDialogue[graph.npcKey].ContainsKey(graphName))
                            npcDialogue[graph.npcKey].Add(graphName, graph);
                    }
                    else
                    {
                        npcDialogue.Add(graph.npcKey, new Dictionary<string, ExecutionGraph>
                        {
                            {graphName, graph}
                        });
                    }
                }

                QuestManager.Instance.CacheDialogue(graph.graphKey, graph);
            }

            // Exit nodes provide only the next task key, so each exit gets an empty condition
            // list.
            foreach (XMLNode exitMetaNode in taskNode.GetNodesOfType("exit"))
            {
                Exit exit = new Exit();
                exit.nextTaskKey = exitMetaNode.GetString("nextTask");

                Exits.Add(exit);
            }

            foreach (XMLNode conditionNode in taskNode.GetNodesOfType("cond"))
            {
                // Condition nodes that CreateFromXML turns into null are skipped.
                QuestCondition condition = QuestCondition.CreateFromXML(conditionNode);

                if (condition != null)
                    conditions.Add(condition);
            }
        }

        #endregion

        //   <---------ToUserXML---------->
        #region ToUserXML

        public XMLNode ToUserXML()
        {
            // Writes the flags as "True"/"False" through bool.ToString. Dialogue progress is saved
            // only for graphs in allDialogue, so ITM_ graphs keep no saved state.
            XMLNode taskNode = new XMLNode("task");

            taskNode.SetAttribute("key", key);
            taskNode.SetAttribute("completed", _isCompleted.ToString());
            taskNode.SetAttribute("handed", _handedIn.ToString());

            foreach (QuestCondition condition in conditions)
            {
                XMLNode conditionNode = condition.ToUserXML();
                taskNode.AddNode(conditionNode);
            }

            foreach (var dialogueKvp in allDialogue)
            {
                XMLNode graphNode = dialogueKvp.Value.ToUserXML();
                taskNode.AddNode(graphNode);
            }

            return taskNode;
        }

        #endregion


        //   <---------FromUserXML--------->
        #region FromUserXML

        public void FromUserXML(XMLNode node)
        {
            // Restores the flags directly, without rechecking conditions, so a saved completed
            // task stays completed.
            _isCompleted = node.GetBoolean("completed");
            _handedIn = node.GetBoolean("handed");

            foreach (XMLNode conditionNode in node.GetNodesOfType("cond"))
            {
                // Saved conditions are matched to loaded ones by key. A saved key with no match is
                // logged and skipped.
                QuestCondition condition =
                    conditions.FirstOrDefault(c => c.key.Equals(conditionNode.GetString("key")));

                if (condition != null)
                    condition.FromUserXML(conditionNode);
                else
                    Debug.LogError("Trying to set condition: " + conditionNode.GetString("key") +
                                   " where none exists");
            }

            foreach (XMLNode dialogueNode in node.GetNodesOfType("beldarel"))
            {
                // Graphs are matched through FindDialogue by their key attribute. Keys not in
                // allDialogue, such as those of ITM_ graphs, are skipped without a log entry.
                ExecutionGraph graph = FindDialogue(dialogueNode.GetString("key"));

                if (graph != null)
                    graph.FromUserXML(dialogueNode);
            }
        }

        #endregion


        public string GetNextTaskKey()
        {
            // A single exit is returned without checking its conditions. With several exits, the
            // first one whose conditions all pass Check() wins, and an exit with an empty
            // condition list always passes. If no exit passes, or there are no exits, the result
            // is null.
            if (Exits.Count == 0) return null;

            if (Exits.Count == 1) return Exits[0].nextTaskKey;

            foreach (Exit exit in Exits)
            {
                bool allConditionsFulfilled = true;
                foreach (QuestCondition condition in exit.conditions)
                    if (!condition.Check())
                    {
                        allConditionsFulfilled = false;
                        break;
                    }

                if (allConditionsFulfilled) return exit.nextTaskKey;
            }

            return null;
        }
    }
}
