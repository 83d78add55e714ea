/*
 * Starts an asynchronous re-check of quests through the quest manager, passing null as the only
 * argument, each time the action runs.
 */
using CinemaDirector;
using QuestSystem;
using UnityEngine;

namespace InteractionSystem.Actions
{
	[CutsceneItemAttribute( "Quest Variables", "StartQuest", new CutsceneItemGenre[] { CutsceneItemGenre.GenericAction } )]
	public class ActionCheckQuests : InteractionSystem.Actions.Action
	{
		protected override void DoActionImpl( InteractionContext context )
		{
			QuestManager.Instance.CheckQuestsAsync(null);
		}
	}
}
