/*
 * Adds an amount to a named condition variable through the command manager, either in any room or
 * only while the current room's key matches RoomName.
 */
using CinemaDirector;
using QuestSystem;
using UnityEngine;

namespace InteractionSystem.Actions
{
	[CutsceneItemAttribute( "Quest Variables", "AddToConditionVar", new CutsceneItemGenre[] { CutsceneItemGenre.GenericAction } )]
	public class ActionQuestAddToConditionVar : InteractionSystem.Actions.Action
	{
		public string VarName = "";
		
		public string RoomName = "";

		public int Amount = 1;

		protected override void DoActionImpl( InteractionContext context )
		{
			// Example: with RoomName "Hall", the amount is added only while the current room's key
			// is "Hall". Nothing happens if no room object is loaded.
			if(RoomName == "")
			{
				CommandManager.Instance.AddToConditionVar(VarName, Amount);
			}
			else
			{
				if(Singleton<GameCore>.Instance.CurrentRoomObject != null && Singleton<GameCore>.Instance.CurrentRoomObject.RoomKey == RoomName)
					CommandManager.Instance.AddToConditionVar(VarName, Amount);
			}
		}
	}
}
