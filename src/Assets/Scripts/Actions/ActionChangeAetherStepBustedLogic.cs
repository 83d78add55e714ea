/*
 * Copies a chosen broken state onto a referenced AetherstepBustedLogic component, translating this
 * class's own BrokenState values into that component's enum.
 */
using CinemaDirector;
using QuestSystem;
using UnityEngine;

namespace InteractionSystem.Actions
{
	public class ActionChangeAetherStepBustedLogic : InteractionSystem.Actions.Action
	{
		/// <summary>
		/// The switch below maps each value by name rather than by casting, so the numbers in this
		/// enum need not match the target's enum.
		/// </summary>
		public enum BrokenState
		{
			Unstable = 0,
			Jittery
		}

		public AetherstepBustedLogic bustedLogic;

		public BrokenState brokenState = BrokenState.Jittery;

		protected override void DoActionImpl(InteractionContext context = null)
		{
			// With no target assigned, the action does nothing.
			if(bustedLogic == null)
				return;
			
			switch(brokenState)
			{
				case BrokenState.Unstable :
					bustedLogic.brokenState = AetherstepBustedLogic.BrokenState.Unstable;
					break;
				case BrokenState.Jittery :
					bustedLogic.brokenState = AetherstepBustedLogic.BrokenState.Jittery;
					break;
			}
		}
	}

}
