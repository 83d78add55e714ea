/*
 * Mission board version of the board panel. Showing it switches the HUD into mission board mode,
 * and quests are requested from the server for the current explorable room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuestSystem;
using UnityEngine;

public class UIMissionBoardPanel : UIBoardPanel {

	public override void Show()
	{
		base.Show();

		UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.MissionBoard;
	}

	protected override void GetQuests(int count, List<Quest> ignoreQuests=null)
	{
		if (ExplorableRoomLogic.instance == null)
		{
			throw new System.NotSupportedException("[MissionBoard] Quests can only be fetched while in an explorable room");
		}

		string mapKey = ExplorableRoomLogic.instance.RoomKey;
		// The room key is looked up as a name in SideQuestJobBoardLocation, and a -1 result is
		// sent as location 0. If there is no explorable room, the request throws before this
		// point.
		int location = EnumExtensions.GetEnumValueForName(mapKey, typeof(Quest.SideQuestJobBoardLocation));
		
		Debug.Log(string.Format("[MissionBoard] Getting quest count={0} in room={1} and location={2} while ignoring quest count={3}", 
			count, 
			mapKey, 
			location,
			ignoreQuests == null ? 0 : ignoreQuests.Count));
		TAExtensionRequestUtility.GetMissionBoardSideQuests(
			GameCore.Instance.SmartFox, 
			count, 
			location == -1 ? 0 : location, 
			ignoreQuests,
			new Action<SideQuestResponse>((SideQuestResponse response) => { ProcessQuests(response); })
		);
	}

}
