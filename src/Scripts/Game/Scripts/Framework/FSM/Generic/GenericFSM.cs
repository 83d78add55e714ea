using System.Collections.Generic;
using System.Linq;
using InteractionSystem;
using InteractionSystem.Actions;
using UnityEngine;

public class GenericFSM : MonoBehaviour
{
    public List<GenericState> states;

    public GenericState CurrentState;

    protected GenericState GetStateByName(string stateName)
    {
        return states.Find(s => s.StateName == stateName);
    }

    public List<Action> Actions
    {
        get { return GetComponents<Action>().ToList(); }
    }

	// Use this for initialization
	void Start ()
	{
	    // When no states are assigned in the inspector, they are gathered from the children and
	    // the first one found becomes the default.
	    if (states == null || states.Count < 1) states = GetComponentsInChildren<GenericState>().ToList();
        InitialiseState("");
	}

    public void ChangeState(string stateName)
    {
        // CurrentState must already be set; an unknown stateName makes Find return null, and the
        // next line then throws.
        CurrentState.gameObject.SetActive(false);
        CurrentState = GetStateByName(stateName);
        CurrentState.gameObject.SetActive(true);

        //Run the Actions
        InteractionManager.Run(CurrentState.Actions);
    }

    public void InitialiseState(string initStateName = "")
    {
        //Deactivate all states first
        foreach (GenericState state in states)
        {
            // Every state is deactivated first, so only the current one ends up active.
            state.gameObject.SetActive(false);
        }
        // Keeps a CurrentState assigned in the inspector; otherwise the first state is used.
        if (!CurrentState) CurrentState = states[0];

        // Run the State Machine Actions
		InteractionManager.Run(Actions);

        // Activate Initial State
        CurrentState.gameObject.SetActive(true);

        //Check if the current state has any Conditions
        if (InteractionManager.Run(CurrentState.Conditions))
        {
            //Run the Actions
            InteractionManager.Run(CurrentState.Actions);
        }
    }
}
