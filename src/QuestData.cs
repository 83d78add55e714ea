using System;
using UnityEngine;
using System.Collections.Generic;

namespace QuestSystem
{
	/// <summary>
	/// One asset holding graphs, quests and runtime vars. Each list starts empty, not null.
	/// </summary>
	[Serializable]
	public class QuestData : ScriptableObject
	{
		// the execution grpahs used
		public List<BeldaRel.ExecutionGraph> graphs = new List<BeldaRel.ExecutionGraph> (0);
		// the quests
		public List<Quest> quests = new List<Quest> (0);
		// the runtiem vars
		public List<QuestVariable> vars = new List<QuestVariable> (0);
	}
}
