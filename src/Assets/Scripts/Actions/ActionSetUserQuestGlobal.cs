/*
 * Sets a user quest global to a string value through the quest manager each time the action runs.
 * Both fields default to empty strings.
 */
using CinemaDirector;
using QuestSystem;
using UnityEngine;

namespace InteractionSystem.Actions
{
	[CutsceneItemAttribute( "Quest Variables", "SetUserQuestGlobal", new CutsceneItemGenre[] { CutsceneItemGenre.GenericAction } )]
	public class ActionSetUserQuestGlobal : InteractionSystem.Actions.Action
	{
		public string VarName = "";
		
		public string Value = "";

		protected override void DoActionImpl( InteractionContext context )
		{
			QuestManager.Instance.UpdateGlobal(VarName, Value);
		}
	}
}
