/*
 * Plays a named iTween event on a target object and reports the tween's "time" value as its
 * completion time, so the action's duration follows the tween.
 */
using CinemaDirector;
using UnityEngine;

namespace InteractionSystem.Actions
{
	[CutsceneItemAttribute( "Tween", "PlayTween", new CutsceneItemGenre[] { CutsceneItemGenre.GenericAction } )]
	public class ActionPlayTween : InteractionSystem.Actions.Action
	{
		public GameObject Target;

		public string TweenName;

		// Looked up again on every access, using the current Target and TweenName.
		private iTweenEvent tween { get { return iTweenEvent.GetEvent(Target, TweenName); } }

		protected override float TimeToComplete
		{
			get
			{
				if(tween.Values.ContainsKey("time"))
				{
					return (float)tween.Values["time"];
				}
				// A tween with no "time" value reports a duration of zero.
				return 0;
			}
		}

		protected override void DoActionImpl( InteractionContext context )
		{
			if(Target == null || tween == null)
				throw new UnityException("Target or Tween does not exist!");

			tween.Play();
		}
	}
}
