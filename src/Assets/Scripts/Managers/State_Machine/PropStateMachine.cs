using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using InteractionSystem.Actions;

public class PropStateMachine : MonoBehaviour
{
	//========================================
	//  a prop with a state machine in its
	// unity object and has various states
	// while keeping 1 prop ID, each state
	// can contain different set ups for
	// things like assets, triggers actions,default actions
	//========================================
	
	//States which this prop can have
	public List<PropState> states;
	
	//Current state of this prop
	public PropState CurrentState;
	//This is the default state that this prop starts in
	private PropState initialState;
	
	//Weather or not this prop has been initialized
	private bool started = false;
	
	public Prop prop
	{
		get 
		{ 
			// Searches the parents on every access.
			return NGUITools.FindInParents<Prop>(gameObject); 
		}
	}
	
	//Gets a state based off its name
	protected PropState GetStateByName(string stateName)
	{
		return states.Find(s => 
		{ 
			// A null entry is logged and skipped rather than stopping the search.
			if (s == null)
			{
				Debug.LogError("Null state found in prop " + prop.Path);
				return false;
			}
			return s.StateName == stateName; 
		});
	}
	
	//Check if this prop has been initialized
	public bool IsInitialised
	{
		// Requires Initialise first, since initialState is unset before it. True only when every
		// action of the initial state is idle.
		get
		{
			foreach(Action action in initialState.Actions) 
			{
	            if(!action.IsIdle) 
	            {
	                return false;
	            }
			}
			
			return true;
		}
	}
	
	#region Actions
	public List<Action> Actions
	{
		get
		{
			return GetComponents<Action>().ToList();
		}		
	}
	#endregion
	
	public Animator anim
	{
		get
		{
			return prop.GetComponentInChildren<Animator>();
		}
	}
	
	/// <summary>
	/// Uses the inspector list. When it is empty, it collects PropStates from children, including
	/// any on this object.
	/// </summary>
	void Awake ()
	{
		// Only initialize once!
		if(this.started)
		{
			return;
		}
		
		// Make sure we have some states!
		if(this.states == null || this.states.Count < 1)
		{
			this.states = GetComponentsInChildren<PropState>().ToList();
		}
		
		this.started = true;
		
	}
	
	//Sets this prop to the given state
	public void ChangeState(string stateName)
	{
		// Requires a current state, so Initialise must run first. The old state transitions out
		// before it is deactivated.
		CurrentState.OnTransitionOut();
		this.OnChangeState(stateName);		
	}
	
	private void OnChangeState(string stateName)
	{
		this.CurrentState.gameObject.SetActive(false);
		// For an unknown name the old state is already off, so no state is active and CurrentState
		// stays null.
		this.CurrentState = GetStateByName(stateName);
		
		if(this.CurrentState == null)
		{
			Debug.LogError("Changing prop [" + prop.propKey + "] to an unknown state [" + stateName + "]");
			return;
		}
		
		this.CurrentState.gameObject.SetActive(true);
		
		this.CurrentState.OnTransitionIn();
		
		// A cutscene takes precedence over the background flag. Otherwise actions run either in
		// the background or against the prop.
		if(CurrentState.cutscene)
		{
			CurrentState.RunActionsViaCutsene();
		}
		else if(CurrentState.RunActionsInBackground)
		{
			InteractionSystem.InteractionManager.RunInBackground(CurrentState.Actions);
		}
		else
		{
			InteractionSystem.InteractionManager.Run(CurrentState.Actions, prop);
		}
	}
	
	//====================================
	//Initializes this prop to the given
	//state
	//
	//Params
	// 	stateName new state to set to
	//=====================================
	public void Initialise(string stateName)
	{
		// Make sure that our initial state exists!
		string initialStateName = (string.IsNullOrEmpty(stateName) ? "Default" : stateName);
		// A null or empty name means "Default". An unknown name falls back to the first listed
		// state, which throws on an empty list.
		initialState = GetStateByName(initialStateName);
		
		// Otherwise,  just use the first one automatically!
		if(!initialState)
		{
			this.initialState = this.states[0];
		}
		this.CurrentState = this.initialState;
		
		//check the states for null values that can create errors and log them
		foreach(PropState s in states)
		{
			if(s.gameObject != null)
			{
				s.gameObject.SetActive(false);
			}
			else Debug.LogError("Invalid state on prop [" + prop.name + "]");
		}
		
		// The machine's own actions run first, while every state is still inactive.
		InteractionSystem.InteractionManager.Run(this.Actions, this.prop);
		this.CurrentState.gameObject.SetActive(true);
		this.CurrentState.OnInitialise();
		// Unlike ChangeState, the initial state's actions run only when its conditions pass.
		if(InteractionSystem.InteractionManager.Run(this.CurrentState.Conditions))
		{
			if(CurrentState.cutscene)
			{
				CurrentState.RunActionsViaCutsene();
			}
			else if(CurrentState.RunActionsInBackground)
			{
				InteractionSystem.InteractionManager.RunInBackground(CurrentState.Actions);
			}
			else
			{
				InteractionSystem.InteractionManager.Run(this.CurrentState.Actions, prop);
			}
		}
		
		
	}
}
