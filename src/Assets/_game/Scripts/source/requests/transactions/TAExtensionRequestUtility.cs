using System;
using System.Collections.Generic;
using Battle;
using QuestSystem;
using ResistanceAcademy;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

// One-call helpers for the server's extension requests: each sends its command and hands the parsed answer
// (null/false/0 when the server refuses) to the callback. They return false when there is no connection to send on.
public static class TAExtensionRequestUtility
{
	/// <summary>
	/// A generic request whose command ID and response parser are supplied per call, so each helper
	/// needs no subclass of its own.
	/// </summary>
	private class Request<T> : TAExtensionRequest<T>
	{
		private readonly string id;
		private readonly Func<SFSObject, T> parse;

		public Request(SmartFox sf, string id, Action<T> onResponse, Func<SFSObject, T> parse)
			: base(sf, onResponse)
		{
			this.id = id;
			this.parse = parse;
		}

		/// <summary>
		/// Exposes the base request's variables so Send can fill them before the request goes out.
		/// </summary>
		public SFSObject Params { get { return Vars; } }

		protected override string Id { get { return id; } }

		protected override T ProcessResponse(SFSObject evtParams)
		{
			// parse runs only on an OK response.
			return IsResponseOk(evtParams) ? parse(evtParams) : default(T);
		}
	}

	/// <summary>
	/// fill writes the parameters before sending. room is passed through for commands addressed to
	/// a room, as the battle helpers do.
	/// </summary>
	private static bool Send<T>(SmartFox sf, string id, Action<T> onResponse, Func<SFSObject, T> parse, Action<SFSObject> fill = null, Room room = null)
	{
		var request = new Request<T>(sf, id, onResponse, parse);
		if (fill != null)
			fill(request.Params);
		return request.Send(room);
	}

	/// <summary>
	/// Parser for commands whose only answer is success. An OK response becomes true.
	/// </summary>
	private static bool Ok(SFSObject p) { return true; }

	/// <summary>
	/// A missing QUEST object maps to null, not to an empty Quest.
	/// </summary>
	private static Quest ReadQuest(ISFSObject obj)
	{
		if (obj == null)
			return null;
		var quest = new Quest();
		quest.FromDefinitionSFSObject(obj);
		return quest;
	}

	/// <summary>
	/// A missing array gives an empty list, never null.
	/// </summary>
	private static List<T> ReadList<T>(ISFSArray array, Func<ISFSObject, T> read)
	{
		var list = new List<T>();
		if (array != null)
			for (int i = 0; i < array.Count; i++)
				list.Add(read(array.GetSFSObject(i)));
		return list;
	}

	/// <summary>
	/// A missing array gives an empty array.
	/// </summary>
	private static string[] ReadStrings(ISFSArray array)
	{
		var list = new List<string>();
		if (array != null)
			for (int i = 0; i < array.Count; i++)
				list.Add(array.GetUtfString(i));
		return list.ToArray();
	}

	// --- Quests -------------------

	public static bool GetQuest(SmartFox sf, string questKey, Action<Quest> onResponse)
	{
		return Send(sf, "GET_QUEST", onResponse, p => ReadQuest(p.GetSFSObject("QUEST")), v => v.PutUtfString("QUEST_KEY", questKey));
	}

	public static bool GetNextMainQuest(SmartFox sf, Action<Quest> onResponse)
	{
		return Send(sf, "GET_NEXT_MAIN_QUEST", onResponse, p => ReadQuest(p.GetSFSObject("QUEST")));
	}

	public static bool GetNextSideQuest(SmartFox sf, Action<Quest> onResponse)
	{
		return Send(sf, "GET_NEXT_SIDE_QUEST", onResponse, p => ReadQuest(p.GetSFSObject("QUEST")));
	}

	public static bool GetMissionBoardSideQuests(SmartFox sf, int count, int location, List<Quest> ignoreQuests, Action<SideQuestResponse> onResponse)
	{
		return Send(sf, "GET_MISSION_BOARD_SIDE_QUESTS", onResponse,
			p => new SideQuestResponse { quests = ReadList(p.GetSFSArray("QUESTS"), ReadQuest), remaining = p.GetInt("REMAINING") },
			v => {
				v.PutInt("COUNT", count);
				v.PutInt("LOCATION", location);
				// A null ignore list is sent as an empty array, so IGNORE is always present.
				var ignored = new List<string>();
				if (ignoreQuests != null)
					ignoreQuests.ForEach(q => ignored.Add(q.QuestKey));
				v.PutUtfStringArray("IGNORE", ignored.ToArray());
			});
	}

	/// <summary>
	/// stars defaults to 0 and is sent as given.
	/// </summary>
	public static bool GetLootTableRewards(SmartFox sf, Action<LootTableRewardsResponse> onResponse, string lootTableKey, int stars = 0)
	{
		// Keys and quantities come from two passes over the same array, so index i of each pair
		// refers to the same entry.
		return Send(sf, "GET_LOOT_TABLE_REWARDS", onResponse, p => new LootTableRewardsResponse {
				rewardItemKeys = ReadList(p.GetSFSArray("rewards"), o => o.GetUtfString("ITEM_KEY")).ToArray(),
				rewardQuantities = ReadList(p.GetSFSArray("rewards"), o => o.GetInt("QUANTITY")).ToArray(),
				otherItemKeys = ReadList(p.GetSFSArray("others"), o => o.GetUtfString("ITEM_KEY")).ToArray(),
				otherItemQuantities = ReadList(p.GetSFSArray("others"), o => o.GetInt("QUANTITY")).ToArray(),
				firstTimeItemsAdded = ReadStrings(p.GetSFSArray("firstTimeItemsAdded"))
			},
			v => { v.PutUtfString("lootTableKey", lootTableKey); v.PutInt("stars", stars); });
	}

	// --- Battle (sent to the battle room) -------------------

	public static bool SelectBattleMove(SmartFox sf, Action<ISFSObject> onResponse, Room battleRoom, BattleMoveRequestData move)
	{
		// Hands the raw response object to the caller to read.
		return Send(sf, "BATTLE_SELECT_MOVE", onResponse, p => p, v => v.PutSFSObject("move", move.ToSFSObject()), battleRoom);
	}

	public static bool BattleHelpSignal(SmartFox sf, Action<bool> onResponse, Room battleRoom)
	{
		return Send(sf, "BATTLE_HELP_SIGNAL", onResponse, Ok, null, battleRoom);
	}

	public static bool BattleAetherHeal(SmartFox sf, Action<bool> onResponse, Room battleRoom, BattleHealRequestData heal)
	{
		return Send(sf, "BATTLE_AETHER_HEAL", onResponse, Ok, v => v.PutSFSObject("heal", heal.ToSFSObject()), battleRoom);
	}

	public static bool Debug_AutoWinBattle(SmartFox sf, Action<bool> onResponse, Room battleRoom)
	{
		return Send(sf, "DEBUG_AUTO_WIN_BATTLE", onResponse, Ok, null, battleRoom);
	}

	// --- Resistance Academy -------------------

	public static bool UnlockRAChapter(SmartFox sf, Action<bool> onResponse, string chapterKey)
	{
		// The two chapter-unlock and activity-update calls use dedicated request classes instead
		// of the generic Send.
		var request = new TAUnlockRAChapterER(sf, onResponse);
		request.InitializeData(chapterKey);
		return request.Send();
	}

	public static bool UpdateRAUserActivity(SmartFox sf, Action<bool> onResponse, UserActivityData userActivity)
	{
		var request = new TAUpdateRAUserActivityER(sf, onResponse);
		request.InitializeData(userActivity);
		return request.Send();
	}

	public static bool GetUnlockedRAChapterKeys(SmartFox sf, Action<List<ChapterDefinition>> onResponse)
	{
		return Send(sf, "GET_UNLOCKED_RA_CHAPTERS", onResponse, p => ReadList(p.GetSFSArray("chapters"), ChapterDefinition.FromSFSObject));
	}

	public static bool GetRAChapterData(SmartFox sf, Action<ChapterData> onResponse, string chapterKey)
	{
		return Send(sf, "GET_RA_CHAPTER_DATA", onResponse, p => ChapterData.FromSFSObject(p.GetSFSObject("chapterData")), v => v.PutUtfString("key", chapterKey));
	}

	public static bool GetRAChapterActivityCount(SmartFox sf, Action<int> onResponse, string chapterKey)
	{
		return Send(sf, "GET_RA_CHAPTER_ACTIVITY_COUNT", onResponse, p => p.GetInt("count"), v => v.PutUtfString("key", chapterKey));
	}

	public static bool GetNextRAActivities(SmartFox sf, Action<List<ActivityData>> onResponse, string completedActivityKey, ChapterDefinition chapter)
	{
		// A null chapter sends a null key. A null completedActivityKey is sent as an empty string.
		return Send(sf, "GET_NEXT_RA_ACTIVITIES", onResponse, p => ReadList(p.GetSFSArray("activities"), ActivityData.FromSFSObject),
			v => { v.PutUtfString("key", chapter == null ? null : chapter.Key); v.PutUtfString("completedActivityKey", completedActivityKey ?? string.Empty); });
	}
}

// The server's draw from a loot table: the rewards given, the other items shown on the spinner, and the item keys the user got for the first time.
public class LootTableRewardsResponse
{
	public string[] rewardItemKeys;
	/// <summary>
	/// Parallel to rewardItemKeys: same length, same order. otherItemQuantities pairs with
	/// otherItemKeys the same way.
	/// </summary>
	public int[] rewardQuantities;
	public string[] otherItemKeys;
	public int[] otherItemQuantities;
	public string[] firstTimeItemsAdded;
}
