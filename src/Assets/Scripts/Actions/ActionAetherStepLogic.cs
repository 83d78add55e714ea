/*
 * Fires an animator trigger on the owning prop only when the game core flags a pending aether
 * spawn, then clears that flag so one request fires the trigger once.
 */
using CinemaDirector;
using QuestSystem;
using UnityEngine;

namespace InteractionSystem.Actions
{
	[CutsceneItemAttribute( "Specialised", "AetherStepLogic", new CutsceneItemGenre[] { CutsceneItemGenre.GenericAction } )]
	public class ActionAetherStepLogic : InteractionSystem.Actions.Action
	{
		public Animator Anim;

		public string Trigger;

		void Start()
		{
			// When no Animator is assigned, the first Animator under the nearest parent Prop is
			// used; DoActionImpl relies on Anim being set by this point.
			if(Anim == null)
			{
				Anim = NGUITools.FindInParents<Prop>(this.transform).GetComponentInChildren<Animator>();
			}
		}

		protected override void DoActionImpl( InteractionContext context )
		{
			if(Singleton<GameCore>.Instance.requiresAetherSpawn)
			{
				Debug.Log("[FIX] RequiredAetherSpawn");
				// The flag is cleared before the trigger, so later runs log and skip until
				// something sets the flag again.
				Singleton<GameCore>.Instance.requiresAetherSpawn = false;
				Anim.SetTrigger(Trigger);
			}
			else
			{
				Debug.Log("[FIX] Did not require Aether Spawn");
			}
		}
	}
}
