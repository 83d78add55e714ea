/*
 * Base for actions that use the scene's AirPumpScript, which PreAction finds and stores for
 * subclasses.
 */
using UnityEngine;
using InteractionSystem.Actions;
using CinemaDirector;

public abstract class ActionAirPump : Action
{
	protected AirPumpScript airPumpScript;

	protected override void PreAction()
	{
		airPumpScript = FindObjectOfType<AirPumpScript>();
	}
}
