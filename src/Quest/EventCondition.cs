/*
 * Matches quest events by type and, when given, by key and path. The matched-event tally is saved
 * with the user's progress through ToUserXML and FromUserXML. The definition attributes are read
 * and written by FromXML and ToXML. Only ProcessEvent raises the tally and sets IsMet, Check just
 * reports it, and Reset zeroes the tally after the base reset.
 */
using System;

namespace QuestSystem
{
	// A condition met by quest events: <cond type="QuestSystem.EventCondition" key=".." event="PropChangeState" eventKey=".." path=".." count="1"/>.
	// It counts the events of its type whose key and path match (when given) and latches once the count is reached.
	public class EventCondition : QuestCondition
	{
		public string eventType = "";
		public string eventKey = "";
		public string eventPath = "";
		public int count = 1;
		int seen;

		public override bool Check()
		{
			return IsMet;
		}

		public override void ProcessEvent(QuestEvent qe, QuestEventResult qer)
		{
			if (IsMet || qe.Type != eventType)
				return;
			// An empty key or path matches anything, and a given one is compared ignoring case, so
			// eventKey "door" matches a key "DOOR".
			if (!string.IsNullOrEmpty(eventKey) && !string.Equals(eventKey, qe.Key, StringComparison.OrdinalIgnoreCase))
				return;
			if (!string.IsNullOrEmpty(eventPath) && !string.Equals(eventPath, qe.Path, StringComparison.OrdinalIgnoreCase))
				return;
			seen++;
			qer.dirty = true;
			// With count 1 the first match completes the condition. A count of 0 or below also
			// completes on the first match, because seen is then already 1.
			if (seen >= count)
			{
				IsMet = true;
				qer.conditionCompleted = true;
			}
		}

		public override void Reset()
		{
			base.Reset();
			seen = 0;
		}

		public override void FromXML(XMLNode node)
		{
			base.FromXML(node);
			eventType = node.GetString("event") ?? "";
			eventKey = node.GetString("eventKey") ?? "";
			eventPath = node.GetString("path") ?? "";
			count = node.GetInteger("count", 1);
		}

		public override XMLNode ToXML()
		{
			XMLNode node = base.ToXML();
			node.SetAttribute("event", eventType);
			node.SetAttribute("eventKey", eventKey);
			node.SetAttribute("path", eventPath);
			node.SetAttribute("count", count.ToString());
			return node;
		}

		public override void FromUserXML(XMLNode node)
		{
			base.FromUserXML(node);
			seen = node.GetInteger("seen", 0);
		}

		public override XMLNode ToUserXML()
		{
			XMLNode node = base.ToUserXML();
			node.SetAttribute("seen", seen.ToString());
			return node;
		}
	}
}
