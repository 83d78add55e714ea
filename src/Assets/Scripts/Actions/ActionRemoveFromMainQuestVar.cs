/*
 * Removes the variable stored under Key from the main quest, doing nothing when no main quest is
 * active.
 */
using CinemaDirector;
using QuestSystem;
using UnityEngine;

namespace InteractionSystem.Actions
{
	[CutsceneItemAttribute( "Quest Variables", "RemoveFromMainQuestVar", new CutsceneItemGenre[] { CutsceneItemGenre.GenericAction } )]
	public class ActionRemoveFromMainQuestVar : InteractionSystem.Actions.Action
	{
		// Must match the key used when the variable was written, for example by
		// ActionAddToMainQuestVar.
		public string Key;

		protected override void DoActionImpl( InteractionContext context )
		{
			if(QuestManager.Instance.MainQuest != null)
			{
				QuestManager.Instance.MainQuest.RemoveVariable(Key);
			}
		}
	}
}
