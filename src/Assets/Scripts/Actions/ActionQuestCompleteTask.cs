/*
 * Sends a "CompleteTask" quest event carrying the configured quest key to the quest manager. The
 * event is sent with no parameters.
 */
using CinemaDirector;
using QuestSystem;
using UnityEngine;

namespace InteractionSystem.Actions
{
	[CutsceneItemAttribute( "Quest Variables", "AddToQuestVar", new CutsceneItemGenre[] { CutsceneItemGenre.GenericAction } )]
	public class ActionQuestCompleteTask : InteractionSystem.Actions.Action
	{
		public string QuestKey = "";

		protected override void DoActionImpl( InteractionContext context )
		{
			QuestEvent questEvent = new QuestEvent("CompleteTask", QuestKey);
			QuestManager.Instance.ProcessEvent(questEvent);
		}
	}
}
