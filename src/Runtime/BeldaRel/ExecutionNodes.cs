using System;
using System.Collections.Generic;
using System.Linq;
using BeldaRel;
using QuestSystem;

namespace BeldaRel
{
	// A node of a dialogue graph (<beldarel>/<exg>): its outputs link a choice index to the id of the next node.
	// Execute does the node's work and returns the node the graph walks to next.
	[Serializable]
	public class ExecutionNode
	{
		/// <summary>
		/// FromXML maps the "type" attribute to these members by name and ToXML writes the name, so
		/// renaming a member breaks graphs already saved.
		/// </summary>
		public enum Type
		{
			Start,
			End,
			Dialogue,
			Decision,
			Command,
			Condition,
			GiveQuest,
			GiveItem,
			UpdateCondition,
			SendMessage,
			Random,
			DebugLog,
			EnterGraph
		}

		[Serializable]
		public class NodeLink
		{
			/// <summary>
			/// The choice number GetLinkedNode looks for, not the link's position in outputs. When
			/// two links share an index, only the first one counts.
			/// </summary>
			public int outputIndex;
			public int targetNodeId;

			public NodeLink(int outputIndex, int targetNodeId)
			{
				this.outputIndex = outputIndex;
				this.targetNodeId = targetNodeId;
			}
		}

		public int id;
		public Type type;
		public List<NodeLink> outputs = new List<NodeLink>();

		// SendMessage/DebugLog settings: data = target, method, argument; i_data = selection kind, argument kind
		public string[] data = new string[3];
		public int[] i_data = new int[2];
		public float[] f_data = new float[1];
		public object[] o_data = new object[1];

		public void Init(int id, Type type)
		{
			this.id = id;
			this.type = type;
		}

		public virtual void FromXML(XMLNode node)
		{
			// A node without an id gets 0, the id EnterGraphNode falls back to.
			Init(node.GetInteger("id", 0), (Type)Enum.Parse(typeof(Type), node.GetString("type")));
			foreach (XMLNode o in node.GetNodesOfType("out"))
				outputs.Add(new NodeLink(o.GetInteger("choice", outputs.Count), o.GetInteger("nodeId", 0)));
			for (int i = 0; i < data.Length; i++)
				data[i] = node.GetString("data" + i);
			for (int i = 0; i < i_data.Length; i++)
				i_data[i] = node.GetInteger("idata" + i, 0);
			f_data[0] = (float)node.GetDouble("fdata0", 0);
			// o_data[0] starts as the argument string, but ToXML writes only data, so data[2] is
			// what gets saved.
			o_data[0] = data[2];
		}

		public XMLNode ToXML()
		{
			XMLNode node = new XMLNode("node");
			node.SetAttribute("id", id.ToString());
			node.SetAttribute("type", type.ToString());
			foreach (NodeLink link in outputs)
			{
				XMLNode o = new XMLNode("out");
				o.SetAttribute("choice", link.outputIndex.ToString());
				o.SetAttribute("nodeId", link.targetNodeId.ToString());
				node.AddNode(o);
			}
			for (int i = 0; i < data.Length; i++)
				if (data[i] != null) node.SetAttribute("data" + i, data[i]);
			for (int i = 0; i < i_data.Length; i++)
				if (i_data[i] != 0) node.SetAttribute("idata" + i, i_data[i].ToString());
			// With the invariant culture the separator stays "." whatever the locale, so 0.5 is
			// written "0.5", never "0,5".
			if (f_data[0] != 0) node.SetAttribute("fdata0", f_data[0].ToString(System.Globalization.CultureInfo.InvariantCulture));
			// This runs after the out elements are added, which DecisionNode.WriteXML relies on.
			WriteXML(node);
			return node;
		}

		protected virtual void WriteXML(XMLNode node)
		{
		}

		public virtual ExecutionNode Execute(ExecutionGraph graph)
		{
			return GetLinkedNode(graph, 0);
		}

		public ExecutionNode GetLinkedNode(ExecutionGraph graph, int choice)
		{
			NodeLink link = outputs.FirstOrDefault(l => l.outputIndex == choice);
			// Gives null when there is no link with this choice or no graph.
			return link == null || graph == null ? null : graph.GetNode(link.targetNodeId);
		}

		protected static void AddText(XMLNode node, string name, string text)
		{
			// Empty text writes no element at all.
			if (!string.IsNullOrEmpty(text))
				node.AddTextNode(name, text);
		}
	}

	// A node the walk stops at until the player (or the dialogue UI) moves it on.
	[Serializable]
	public class InputNode : ExecutionNode
	{
		public override ExecutionNode Execute(ExecutionGraph graph)
		{
			// Returning itself keeps the walk at this node, and every further Execute repeats the
			// node's work.
			return this;
		}
	}

	[Serializable]
	public class StartNode : ExecutionNode
	{
	}

	// Marks the graph completed by the player and tells the quests about it.
	[Serializable]
	public class EndNode : ExecutionNode
	{
		public override ExecutionNode Execute(ExecutionGraph graph)
		{
			if (graph != null)
			{
				// This flag is set even when there is no graph key, so no quest event follows.
				graph.CompletedByPlayer = true;
				if (!string.IsNullOrEmpty(graph.graphKey))
					QuestManager.Instance.ProcessEvent(new QuestEvent("GraphComplete", graph.graphKey));
			}
			return null;
		}
	}

	// Runs the game commands written in the node, one per line (StartQuest(key), BeginDialogType(...), ...).
	[Serializable]
	public class CommandNode : ExecutionNode
	{
		public string commands;

		public override void FromXML(XMLNode node)
		{
			base.FromXML(node);
			commands = node.GetTextNode("commands");
		}

		protected override void WriteXML(XMLNode node)
		{
			AddText(node, "commands", commands);
		}

		public override ExecutionNode Execute(ExecutionGraph graph)
		{
			// Empty commands are skipped, and the walk still follows output 0.
			if (!string.IsNullOrEmpty(commands))
				CommandManager.Instance.ExecuteCommands(commands);
			return GetLinkedNode(graph, 0);
		}
	}

	// Output 0 when its conditions hold, output 1 otherwise.
	[Serializable]
	public class ConditionNode : ExecutionNode
	{
		public string conditions;

		public override void FromXML(XMLNode node)
		{
			base.FromXML(node);
			conditions = node.GetTextNode("conditions");
		}

		protected override void WriteXML(XMLNode node)
		{
			AddText(node, "conditions", conditions);
		}

		public override ExecutionNode Execute(ExecutionGraph graph)
		{
			// Empty conditions count as met. Without an output 1, a failed check gives null.
			bool met = string.IsNullOrEmpty(conditions) || ConditionManager.Instance.CheckConditions(conditions);
			return GetLinkedNode(graph, met ? 0 : 1);
		}
	}

	// Takes the first output whose condition holds (an output without one always holds).
	[Serializable]
	public class DecisionNode : ExecutionNode
	{
		public List<string> conditions = new List<string>();

		public override void FromXML(XMLNode node)
		{
			base.FromXML(node);
			// conditions[i] belongs to the i-th out element, which base.FromXML turned into
			// outputs[i]. A missing attribute becomes "", and "" always holds.
			foreach (XMLNode o in node.GetNodesOfType("out"))
				conditions.Add(o.GetString("conditions") ?? "");
		}

		protected override void WriteXML(XMLNode node)
		{
			int i = 0;
			// ToXML wrote one out element per link in outputs order, so position i still matches
			// conditions[i].
			foreach (XMLNode o in node.GetNodesOfType("out"))
			{
				if (i < conditions.Count && !string.IsNullOrEmpty(conditions[i]))
					o.SetAttribute("conditions", conditions[i]);
				i++;
			}
		}

		public override ExecutionNode Execute(ExecutionGraph graph)
		{
			// Outputs are tried by list position, not by outputIndex. The first one that holds
			// wins, and null comes back when none does.
			for (int i = 0; i < outputs.Count; i++)
			{
				string condition = i < conditions.Count ? conditions[i] : "";
				if (string.IsNullOrEmpty(condition) || ConditionManager.Instance.CheckConditions(condition))
					return graph.GetNode(outputs[i].targetNodeId);
			}
			return null;
		}
	}

	[Serializable]
	public class RandomNode : ExecutionNode
	{
		public override ExecutionNode Execute(ExecutionGraph graph)
		{
			// The int Range excludes its maximum, so with 3 outputs it picks 0, 1 or 2 with equal
			// chance.
			return outputs.Count == 0 ? null : graph.GetNode(outputs[UnityEngine.Random.Range(0, outputs.Count)].targetNodeId);
		}
	}

	// Continues the walk in another graph, from its start node.
	[Serializable]
	public class EnterGraphNode : ExecutionNode
	{
		public ExecutionGraph Graph;

		public override ExecutionNode Execute(ExecutionGraph graph)
		{
			if (graph == null)
				return null;
			// When there is no Start node, the node with id 0 is used.
			return graph.nodes.FirstOrDefault(n => n.type == Type.Start) ?? graph.GetNode(0);
		}
	}
}

namespace QuestSystem
{
	// A line the NPC says, with up to three choices (button labels) and what the player says for each.
	[Serializable]
	public class ConversationNode : InputNode
	{
		public string conversationText;
		public string emotion;
		public List<string> choices = new List<string>();
		public List<string> choicesText = new List<string>();

		public ConversationNode()
		{
		}

		public ConversationNode(string conversationText, List<string> choices, List<string> choicesText, string emotion)
		{
			// The parameterless constructor leaves id and type to FromXML.
			Init(0, Type.Dialogue);
			this.conversationText = conversationText;
			// Null lists become empty so that WriteXML's ForEach has something to walk.
			this.choices = choices ?? new List<string>();
			this.choicesText = choicesText ?? new List<string>();
			this.emotion = emotion;
		}

		public override void FromXML(XMLNode node)
		{
			base.FromXML(node);
			conversationText = node.GetTextNode("text") ?? "";
			emotion = node.GetString("emotion") ?? "";
			foreach (XMLNode choice in node.GetNodesOfType("choice"))
			{
				// The link index is the choice's position, counted before it is added, so the
				// second choice links as 1. A choice without nodeId keeps its position but gets no
				// link. An out link with the same index was added earlier and wins.
				int? target = choice.GetInteger("nodeId");
				if (target.HasValue)
					outputs.Add(new NodeLink(choices.Count, target.Value));
				choices.Add(choice.Text ?? "");
			}
			foreach (XMLNode choiceText in node.GetNodesOfType("choiceText"))
				choicesText.Add(choiceText.Text ?? "");
		}

		protected override void WriteXML(XMLNode node)
		{
			if (!string.IsNullOrEmpty(emotion)) node.SetAttribute("emotion", emotion);
			AddText(node, "text", conversationText);
			// Empty choices are written too, which keeps positions aligned with choicesText. The
			// targets need no attribute here: ToXML saved them as out links with the same index.
			choices.ForEach(c => node.AddTextNode("choice", c));
			choicesText.ForEach(c => node.AddTextNode("choiceText", c));
		}
	}

	// Gives the player an item when the walk reaches it; the dialogue shows the item before moving on.
	[Serializable]
	public class GiveItemNode : InputNode
	{
		public string ItemKey;
		public int Amount = 1;

		public override void FromXML(XMLNode node)
		{
			base.FromXML(node);
			// The attribute is read first, then a text node. WriteXML always writes the attribute.
			ItemKey = node.GetString("item") ?? node.GetTextNode("item");
			// Amount defaults to 1 when missing. Zero or less gives nothing.
			Amount = node.GetInteger("amount", 1);
		}

		protected override void WriteXML(XMLNode node)
		{
			node.SetAttribute("item", ItemKey);
			node.SetAttribute("amount", Amount.ToString());
		}

		public override ExecutionNode Execute(ExecutionGraph graph)
		{
			if (!string.IsNullOrEmpty(ItemKey) && Amount > 0)
				Item.ItemManager.Instance.AddItem(ItemKey, Amount);
			// Because the node stays current, each further Execute adds the item again.
			return this;
		}
	}

	// Starts the quest named in the node.
	[Serializable]
	public class GiveQuestNode : ExecutionNode
	{
		public string questKey;

		public override void FromXML(XMLNode node)
		{
			base.FromXML(node);
			questKey = node.GetString("quest") ?? node.GetTextNode("quest");
		}

		protected override void WriteXML(XMLNode node)
		{
			node.SetAttribute("quest", questKey);
		}

		public override ExecutionNode Execute(ExecutionGraph graph)
		{
			if (!string.IsNullOrEmpty(questKey))
				QuestManager.Instance.StartQuest(questKey);
			return GetLinkedNode(graph, 0);
		}
	}

	// Sets a variable on every unfinished active quest.
	[Serializable]
	public class UpdateQuestVariableNode : ExecutionNode
	{
		public string variable;
		public string value;

		public override void FromXML(XMLNode node)
		{
			base.FromXML(node);
			variable = node.GetString("variable");
			value = node.GetString("value");
		}

		protected override void WriteXML(XMLNode node)
		{
			node.SetAttribute("variable", variable);
			node.SetAttribute("value", value);
		}

		public override ExecutionNode Execute(ExecutionGraph graph)
		{
			QuestManager.Instance.UpdateQuestVariables(variable, value);
			return GetLinkedNode(graph, 0);
		}
	}
}
