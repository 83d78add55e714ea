/*
 * Carries a list of quests and a remaining count; a default value leaves quests null.
 */
using System.Collections.Generic;

namespace QuestSystem
{
	public struct SideQuestResponse
	{
		public List<Quest> quests;
		public int remaining;
	}
}
