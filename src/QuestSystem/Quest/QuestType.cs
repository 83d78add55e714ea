using System;
using System.Collections.Generic;

namespace QuestSystem
{
	// The quest's kind as the server names it ("MAIN", "SIDE"); read from a definition by an explicit cast from its string.
	public sealed class QuestType
	{
		private static readonly Dictionary<string, QuestType> known = new Dictionary<string, QuestType>(StringComparer.OrdinalIgnoreCase);

		public static readonly QuestType NONE = new QuestType("NONE");
		public static readonly QuestType MAIN = new QuestType("MAIN");
		public static readonly QuestType SIDE = new QuestType("SIDE");

		private readonly string name;

		private QuestType(string name)
		{
			this.name = name;
			known[name] = this;
		}

		public override string ToString()
		{
			return name;
		}

		public static explicit operator QuestType(string name)
		{
			QuestType type;
			if (string.IsNullOrEmpty(name) || !known.TryGetValue(name.Trim(), out type))
				return NONE;
			return type;
		}
	}
}
