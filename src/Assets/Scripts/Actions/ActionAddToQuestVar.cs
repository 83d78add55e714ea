/*
 * Turns the configured variable name and amount into an "AddToQuestVar" quest event and hands it
 * to the quest manager for processing.
 */
using CinemaDirector;
using QuestSystem;
using UnityEngine;

namespace InteractionSystem.Actions
{
	[CutsceneItemAttribute( "Quest Variables", "AddToQuestVar", new CutsceneItemGenre[] { CutsceneItemGenre.GenericAction } )]
	public class ActionAddToQuestVar : InteractionSystem.Actions.Action
	{
		public string VarName = "";
		public int Amount = 1;
		
		protected override void DoActionImpl( InteractionContext context )
		{
			QuestEvent questEvent = new QuestEvent("AddToQuestVar", VarName);
			// Path is set to VarName explicitly as well as being passed to the constructor. The
			// amount travels in the parameters dictionary under the "amount" key.
			questEvent.Path = VarName;
			questEvent.parameters["amount"] = Amount;
			QuestManager.Instance.ProcessEvent(questEvent);
		}
	}
}
