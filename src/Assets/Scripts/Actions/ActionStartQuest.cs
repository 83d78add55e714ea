/*
 * Starts the quest named by QuestKey through the quest manager, passing true as the second
 * argument, whenever the action runs.
 */
using CinemaDirector;
using QuestSystem;
using UnityEngine;

namespace InteractionSystem.Actions
{
	[CutsceneItemAttribute( "Quest Variables", "StartQuest", new CutsceneItemGenre[] { CutsceneItemGenre.GenericAction } )]
	public class ActionStartQuest : InteractionSystem.Actions.Action
	{
		public string QuestKey = "";

		protected override void DoActionImpl( InteractionContext context )
		{
			QuestManager.Instance.StartQuest(QuestKey, true);
		}
	}
}
