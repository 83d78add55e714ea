/*
 * Cutscene action that ramps an Animator float from 0 to NewParValue. DoActionImpl resets
 * completion, and Update advances it each frame until it reaches 1, which is also when IsFinished
 * turns true.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem.Actions;


[CutsceneItem("Animation (Mecanim)", "AnimatorSetFloatOverTime", new[]
	 {
		 CutsceneItemGenre.ActionItem
	 })]
public class ActionAnimatorSetFloatOverTime : ActionAnimatorBase
{
	public string ParameterName;
	public float speedOrTime = 1;
	public float NewParValue;
	public enum MoveMethod
	{
		Speed,
		Timed
	}

	public MoveMethod moveMethod = MoveMethod.Speed;

	private bool updating;
	private float completion;

	protected override void DoActionImpl(InteractionContext context)
	{
		Setup();
	}

	private void Setup()
	{
		updating = true;
		completion = 0;
	}

	#region Update

	private void Update()
	{
		if (updating && completion < 1)
		{
			float speedVehicle = 0;
			if (moveMethod == MoveMethod.Timed)
			{
				// In Timed mode speedOrTime is a duration: 2 gives a rate of 0.5 per second, so
				// the ramp takes two seconds; in Speed mode it is the rate itself.
				speedVehicle = 1 / speedOrTime;
			}
			else
			{
				speedVehicle = speedOrTime;
			}

			completion += Time.deltaTime * speedVehicle;
			if (completion > 1)
			{
				completion = 1;
			}
			Anim.SetFloat(ParameterName, completion * NewParValue);
		}
	}

	#endregion 

	public override bool IsFinished
	{
		get
		{
			return completion >= 1;
		}
	}

	public override string ValidityErrors
	{
		get
		{
			string errors = "";
			errors += base.ValidityErrors;
			if (string.IsNullOrEmpty(ParameterName))
			{
				errors += "\n[ParameterName] has not been assigned a string value.";
			}
			return errors;
		}
	}
}
