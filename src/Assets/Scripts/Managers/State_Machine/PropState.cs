/*
 * One state of a prop's state machine. It exposes its child triggers and its own actions and
 * conditions, and runs an optional cutscene. The parent PropStateMachine calls OnInitialise,
 * OnTransitionIn and OnTransitionOut. When a cutscene is set, entering the state opens a
 * "Cutscene" user transaction, and leaving the state or the cutscene finishing closes it one frame
 * later. While the cutscene plays, actions can pause it until they finish. Chat is turned on
 * during the cutscene and restored to its earlier setting when it ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using InteractionSystem.Actions;
using InteractionSystem.Triggers;
using InteractionSystem.Conditions;
using CinemaDirector;
using System.Collections;

public class PropState : MonoBehaviour
{
	[HideInInspector]
	public string description = "";
	
	public Cutscene cutscene;
	public bool RunActionsInBackground;
	
	/// <summary>
	/// Actions that must finish before a paused cutscene resumes; the list is drained by
	/// PauseCutsceneUntilActionsEnd.
	/// </summary>
	private List<Action> actionsToWaitFor = new List<Action>();
	
	/// <summary>
	/// Set while the pause coroutine runs, so further waits join the current pause instead of
	/// starting another one.
	/// </summary>
	private bool pausingCutscene;
	private bool chatWasEnabled;
	
	/// <summary>
	/// Makes closing the transaction happen at most once per opening.
	/// </summary>
	private bool isCutsceneTransactionOpen;
	
	protected PropStateMachine stateMachine
	{
		get
		{
			// Looked up on each access, so this state must be a direct child of a
			// PropStateMachine.
			return transform.parent.GetComponent<PropStateMachine>();
		}
	}
	
	private bool cleanedUpCutscene;
	
	private string cachedName;	// The initial name of this state game object
	public string StateName
	{
		get
		{
			return this.cachedName;
		}
	}
	
	#region Dialogue Triggers
	public List<Trigger> Triggers
	{
		get
		{
			// Triggers come from this object and its children, while actions and conditions come
			// only from this object. Each access builds a new list.
			return GetComponentsInChildren<Trigger>().ToList();
		}
	}
	#endregion
	
	#region Actions
	public List<Action> Actions
	{
		get
		{
			return GetComponents<Action>().ToList();
		}
	}
	#endregion
	
	#region Conditions
	public List<Condition> Conditions
	{
		get
		{
			return GetComponents<Condition>().ToList();
		}
	}
	#endregion
	
	private void Awake()
	{
		// The name is cached so that state lookups by name keep working even if the object is
		// renamed later.
		this.cachedName = gameObject.name;
		
		if(this.cutscene)
		{
			// Optimize for speed!
			this.cutscene.Optimize();	
		}
	}
	
	public bool debugChangeState;
	public void OnInitialise()
	{
		foreach(Trigger t in Triggers) t.OnInitialise();
		
		if(this.cutscene)
		{
			StartCutsceneTransaction();	
		}
	}
	
	public void OnTransitionIn()
	{
		foreach(Trigger t in Triggers) t.OnTransitionIn();
		
		if(this.cutscene)
		{
			// Remembers the chat setting so CutsceneFinished can restore it.
			this.chatWasEnabled = GameCore.Instance.ChatEnabled;
			StartCutsceneTransaction();
		}
	}
		
	public void OnTransitionOut()
	{
		foreach(Trigger t in Triggers) t.OnTransitionOut();
		if(this.cutscene)
		{
			EndCutsceneTransaction();
		}
	}	
	
	public void RunActionsViaCutsene()
	{
		StartCoroutine(PlayCutsceneWhenReady());
	}
	
	private IEnumerator PlayCutsceneWhenReady()
	{
		if(this.cutscene)
		{
			// Waits for any scene transition to end and for the room, the local player and the
			// player's avatar to be ready before starting.
			while(Transition.TransitionManager.IsTransitioning || 
				  ExplorableRoomLogic.instance == null || 
				  !ExplorableRoomLogic.instance.Initialised || 
				  ExplorableRoomLogic.instance.localPlayer == null || 
				  !ExplorableRoomLogic.instance.localPlayer.avatar.Ready) yield return 0;
			
			if(UIChatBox.instance != null) UIChatBox.instance.HideChat();
			
			this.cutscene.Play();
			// Subscribes after Play; the handler is removed again when the cutscene finishes.
			this.cutscene.CutsceneFinished += CutsceneFinished;
			this.chatWasEnabled = GameCore.Instance.ChatEnabled;
			GameCore.Instance.ChatEnabled = true;
		}
	}
	
	public void WaitForActionFinish(Action action)
	{
		actionsToWaitFor.Add(action);
		
		if(!pausingCutscene)
		{
			// Runs on the state machine, not on this object, so the coroutine survives this
			// state's object being deactivated by a state change.
			this.stateMachine.StartCoroutine(PauseCutsceneUntilActionsEnd());
		}
	}
	
	private IEnumerator PauseCutsceneUntilActionsEnd()
	{
		pausingCutscene=true;
		this.cutscene.Pause();
		
		while(actionsToWaitFor.Count > 0)
		{
			yield return 0;
			
			// Checks once per frame after a yield and walks backwards so that RemoveAt does not
			// skip entries.
			for(int i=actionsToWaitFor.Count-1;i>=0;--i)
			{
				if(actionsToWaitFor[i].IsFinished)
				{
					actionsToWaitFor.RemoveAt(i);	
				}
			}
		}
		// Resumes the cutscene only if the machine is still in this state; otherwise it stays
		// paused.
		if(stateMachine.CurrentState == this)
		{
			this.cutscene.Play();
		}
		pausingCutscene = false;
	}
	
	private void CutsceneFinished(object sender, CutsceneEventArgs e)
	{
		// The flag is never cleared, so this cleanup runs at most once for the life of this
		// component.
		if(this.cleanedUpCutscene)
		{
			return;
		}
		EndCutsceneTransaction();
		GameCore.Instance.ChatEnabled = this.chatWasEnabled;
		this.cutscene.CutsceneFinished -= this.CutsceneFinished;
		this.cleanedUpCutscene = true;
	}
	
	private void StartCutsceneTransaction()
	{
		this.isCutsceneTransactionOpen = true;
		Requests.RequestManager.Instance.UserTransactionStack.Start(GameCore.Instance.SmartFox, "Cutscene");
	}
	
	private void EndCutsceneTransaction()
	{
		if (!this.isCutsceneTransactionOpen)
		{
			return;
		}
		
		// Uses the state machine's coroutine host for the same reason as the pause, and clears the
		// flag at once so a second call in the same frame does nothing.
		this.stateMachine.StartCoroutine(EndCutsceneTransactionCoroutine());
		this.isCutsceneTransactionOpen = false;
	}
	
	private IEnumerator EndCutsceneTransactionCoroutine()
	{
		if (this.cutscene)
		{
			// Waits one frame before ending the transaction, and ends it only if a cutscene is
			// still assigned.
			yield return null;
			Requests.RequestManager.Instance.UserTransactionStack.End("Cutscene");
		}
	}
}
