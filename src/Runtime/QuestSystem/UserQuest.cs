/*
 * Holds one player's state for a quest: the tasks in play, the quest variables, and display flags.
 * FromUserSFSObject fills it from a server object whose DETAILS string is parsed as XML. Saved
 * state is applied onto the quest's existing tasks, graphs and conditions by key, so the Quest
 * must already be loaded. ToSFSQuestChange builds an outgoing change message, and ToString formats
 * a summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeldaRel;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace QuestSystem
{
    public class UserQuest
    {
        public enum QuestStatus
        {
            N,
            S,
            C,
            H
        }

        public enum UpdateStatus
        {
            None,
            Updated,
            Completed,
            NewTask
        }

        private const string VariableNodeName = "var";
        private const string KeyAttrName = "key";
        private const string ValueAttrName = "value";
        public Quest quest;
        public bool userDataLoaded;

        public List<QuestTask> userTasks = new List<QuestTask>(0);
        private UpdateStatus toShowStatus;

        private bool toShow;

        public Dictionary<string, string> Variables = new Dictionary<string, string>(0);

        public UserQuest(Quest quest)
        {
            this.quest = quest;
        }

        public bool ToShow
        {
            get { return toShow; }
            set { toShow = value; }
        }

        public UpdateStatus ToShowStatus
        {
            get { return toShowStatus; }
            set { toShowStatus = value; }
        }

        public void FromUserSFSObject(SFSObject sfsQuest)
        {
            XMLNode questDetails = sfsQuest.GetUtfString("DETAILS") != null
                ? Xml.XMLNodeHandler.convert(sfsQuest.GetUtfString("DETAILS"))
                : null;

            // A missing DETAILS string leaves every field as it was, including userDataLoaded.
            if (questDetails != null)
            {
                // Get the variables
                foreach (XMLNode variableInfoNode in questDetails.GetNodesOfType(VariableNodeName))
                    Variables[variableInfoNode.GetString(KeyAttrName)] = variableInfoNode.GetString(ValueAttrName);
                // For var nodes that repeat a key, the last one read wins.
                toShow = questDetails.GetBoolean("toShow");

                // The list is rebuilt on each load in saved order, and saved tasks whose keys are
                // not in quest.tasks are dropped.
                userTasks.Clear();

                foreach (XMLNode taskNode in questDetails.GetNodesOfType("task"))
                {
                    QuestTask task = FindTask(taskNode.GetString(KeyAttrName));

                    if (task != null)
                    {
                        task.FromUserXML(taskNode);
                        userTasks.Add(task);
                    }
                }
                foreach (XMLNode xmlNode in questDetails.GetNodesOfType("beldarel"))
                {
                    var graph = FindDialogue(xmlNode.GetString(KeyAttrName));

                    if (graph != null)
                        graph.FromUserXML(xmlNode);
                }
                // Quest-level conditions are matched by key, and an unknown key only logs an
                // error.
                foreach (XMLNode conditionNode in questDetails.GetNodesOfType("cond"))
				{
					var key = conditionNode.GetString(KeyAttrName);
					QuestCondition condition =
						quest.conditions.FirstOrDefault(c => c.key == key);
					
					if (condition != null)
						condition.FromUserXML(conditionNode);
					else
						Debug.LogError("Trying to set condition: " + key +
									   " where none exists");
				}
                // This is set only when DETAILS was present and produced an XML node.
                userDataLoaded = true;
            }
        }

        public QuestTask FindTask(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;

            return quest.tasks.FirstOrDefault(q => q.key.Equals(key));
        }
        
        
        public ExecutionGraph FindDialogue(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            

            // The inner lookup uses the same key as the outer one, so only a graph stored under
            // its own outer key is found.
            if (quest.npcDialogue.ContainsKey(key)) return quest.npcDialogue[key][key];

            return null;
        }

        public static ISFSObject ToSFSQuestChange(string questKey, QuestStatus? status = null, XMLNode details = null)
        {
            // A null or empty quest key returns null. STATUS is sent as the enum member's name and
            // only when a status is given; DETAILS is sent only when details are given.
            if (string.IsNullOrEmpty(questKey))
                return null;

            SFSObject sfsQuestChange = new SFSObject();
            sfsQuestChange.PutUtfString("QUEST_KEY", questKey);
            if (status != null) sfsQuestChange.PutUtfString("STATUS", status.ToString());

            if (details != null)
                sfsQuestChange.PutUtfStringOrArray("DETAILS", details.ToString());

            return sfsQuestChange;
        }

        public override string ToString()
        {
            // Returns an empty string when no quest is attached, otherwise one line with the key,
            // the status and the details XML.
            if (quest == null) return string.Empty;

            XMLNode detailsNode = quest.ToUserDetails();
            string details = null;

            if (detailsNode != null) details = detailsNode.ToString();

            return string.Format("Key={0}, Status={1}, Details={2}", quest.key, quest.UserStatus, details);
        }
    }
}
