/*
 * Reads the current room's fog level and switches the owning prop to a named state when that level
 * falls on the configured side of a threshold. The comparison is logged either way.
 */
using CinemaDirector;
using UnityEngine;

namespace InteractionSystem.Actions
{
	public class ActionCheckFogLevels : InteractionSystem.Actions.Action
	{
		public float requiredFogLevel;

		public bool greaterThan = true;

		/// <summary>
		/// Holds the last fog level read, so it can be inspected; every run overwrites it.
		/// </summary>
		public float actualFogLevel;

		public string stateName;

		public Prop prop
		{
			get
			{
				// Checks this GameObject first, then the parents. The result is looked up on every
				// access and is not cached.
				Prop thisProp = gameObject.GetComponent<Prop>();
				if(!thisProp)
				{
					thisProp = NGUITools.FindInParents<Prop>(transform);
				}
				return thisProp;
			}
		}

		protected override void DoActionImpl(InteractionContext context)
		{
			RoomFogController fogController = ExplorableRoomLogic.instance.fogController;
			actualFogLevel = fogController.fogLevel;
			Debug.LogError("Fog:  " + fogController.fogLevel + " / " + requiredFogLevel);
			// Example: with requiredFogLevel 0.5 and greaterThan true, the state changes at 0.6
			// but not at 0.5. With greaterThan false, it changes at 0.5 or below.
			if((!greaterThan && fogController.fogLevel <= requiredFogLevel) || (greaterThan && fogController.fogLevel > requiredFogLevel))
			{
				Debug.LogError(fogController.fogLevel + " / " + requiredFogLevel + " not at right fog level, changing state   " + gameObject.name);
				prop.ChangeState(stateName);
			}
			else
			{
				Debug.LogError("Good enough fog level - carrying on " + gameObject.name);
			}
		}
	}

}
