using UnityEngine;
using System.Collections.Generic;
using InteractionSystem.Manager;
using InteractionSystem.Triggers;

/// <summary>
/// Unity sends trigger enter and exit events only when one of the colliders is a trigger.
/// </summary>
[RequireComponent(typeof(Collider))]
public class ColliderListener : MonoBehaviour 
{
	//Allow to attach multiple triggers through inspector
	public List<TriggerCollision> Triggers;

	private void OnTriggerEnter(Collider other)
	{
		triggerTriggers(other.gameObject, ProximityType.Enter);
	}

	private void OnTriggerExit(Collider other)
	{
		triggerTriggers(other.gameObject, ProximityType.Exit);
	}

	//Loop through list of TriggerCollision and attemp to check against it
	private void triggerTriggers(GameObject go, ProximityType pType)
	{
		// Every object that enters or leaves is passed to each trigger in list order, so Triggers
		// must be assigned in the inspector.
		foreach(TriggerCollision trigger in Triggers)
		{
			trigger.CheckTrigger(go, pType);
		}
	}
}
