/*
 * Ends an episode through the quest manager and reports itself finished only after the manager
 * invokes the completion callback.
 */
using System;
using CinemaDirector;
using QuestSystem;
using UnityEngine;

namespace InteractionSystem.Actions
{
	[CutsceneItemAttribute( "Audio", "ChangeQuestIconAction", new CutsceneItemGenre[] { CutsceneItemGenre.AnimationItem } )]
	public class ActionEndEpisode : InteractionSystem.Actions.Action
	{
		public EpisodeCode code;
		
		// Starts true, so IsFinished stays false until the EndEpisode callback clears it. Nothing
		// here sets it back to true.
		private bool running = true;

		public override bool IsFinished
		{
			get
			{
				return !running;
			}
		}

		protected override void DoActionImpl(InteractionContext context)
		{
			QuestManager.Instance.EndEpisode(code, delegate
			{
				running = false;
			});
		}
	}
}
