using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;

[CutsceneItem ("Audio", "AM_StopProceduralSound", new[] {CutsceneItemGenre.ActionItem})]
public class Action_AM_StopProceduralSound : Action {
	public Transform target;
	public bool cutOffCurrentlyPlayingSounds;

	
	private bool isDone;
	
	private AudioPlayProcedural audioPlayProcedural;

	
	// The component is cached once here, so later changes to target are not picked up.
	private void Start()
	{
		//If no target set, should assign to self here
		if (target == null) {
			target = this.transform;
		}
		//Try to get component from target gameObject.
		audioPlayProcedural = target.GetComponent<AudioPlayProcedural> ();
	}
	
	protected override void DoActionImpl(InteractionContext context)
	{
		isDone = false;
		
		//If couldn't find component. 
		if (audioPlayProcedural == null) {
			Debug.Log("[AUDIO] Tried to stop sound on "+target.name+" but can't find the AudioPlayProcedural component.");
		}
		//Else, found it, tell it to stop playing!
		else {
			// The action finishes immediately either way; a missing component is only logged.
			audioPlayProcedural.StopPlaying(cutOffCurrentlyPlayingSounds);
		}

		isDone = true;
	}
	
	public override bool IsFinished { get { return isDone; } }
	
	public override string ValidityErrors
	{
		get
		{
			var errors = "";
			errors += base.ValidityErrors;
			
			if(target == null)
			{
				errors += "\n[Target] has not been assigned.";
			}
			
			return errors;
		}
	}
}
