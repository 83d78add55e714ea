/*
 * Writes the Key/Value pair into the main quest's variables whenever the action runs.
 */
using CinemaDirector;
using QuestSystem;
using UnityEngine;

namespace InteractionSystem.Actions
{
	[CutsceneItemAttribute( "Quest Variables", "AddToMainQuestVar", new CutsceneItemGenre[] { CutsceneItemGenre.GenericAction } )]
	public class ActionAddToMainQuestVar : InteractionSystem.Actions.Action
	{
		public string Key;
		public string Value;

		protected override void DoActionImpl( InteractionContext context )
		{
			// With no main quest active, the action does nothing instead of failing.
			if(QuestManager.Instance.MainQuest != null)
			{
				QuestManager.Instance.MainQuest.UpdateVariable(Key, Value);
			}
		}
	}
}
