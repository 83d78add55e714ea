/*
 * Moves a prop, found by name in the current explorable room, from a start pose to an end pose
 * over successive frames. PreAction caches the prop's transform. DoActionImpl calls Setup, which
 * records the start and end position and rotation and switches on per-frame Update. Move then
 * advances a completion fraction and interpolates toward the end. Setup relies on the transform
 * cached by PreAction: without it, the action counts as finished at once.
 */
using UnityEngine;
using InteractionSystem.Actions;
using CinemaDirector;

[CutsceneItemAttribute("Props", "MovePropToPoint", CutsceneItemGenre.AnimationItem)]
public class ActionMovePropToPoint : Action
{
	/// <summary>
	/// In Speed mode this is the completion fraction gained per second. In Timed mode it is the
	/// duration in seconds. For example, Timed with 2 gives a rate of 0.5 per second, so the move
	/// ends after 2 seconds.
	/// </summary>
	public float value = 1.0f;
	public enum MoveType
	{
		Location,
		Rotation,
		LocAndRot,
		LocAndFace
	}
	public enum MoveMethod
	{
		Speed,
		Timed
	}
	private bool updating = false;
	public Transform destination;
	public Transform startPoint;

	private Vector3 startLoc = Vector3.zero;
	private Quaternion startRot = new Quaternion(0.0f,0.0f,0.0f,0.0f);
	private Vector3 endLoc = Vector3.zero;
	private Quaternion endRot = new Quaternion(0.0f,0.0f,0.0f,0.0f);

	public MoveType moveType = MoveType.Location;
	public MoveMethod moveMethod = MoveMethod.Speed;
	private float completion = 0.0f;

	public string propName;

	private Transform propTransform;

	override protected void DoActionImpl (InteractionContext context)
	{
		Setup();
	}

	void Update()
	{
		if(updating)
		{
			Move();
		}
	}

	void Setup()
	{
		updating = true;
		completion = 0.0f;
		// With no prop, completion is set to 1 so IsFinished is true and Move returns at once.
		if(propTransform == null)
		{
			completion = 1.0f;
			return;
		}

		if(destination == null)
		{
			// An unset destination or start point falls back to the prop's current pose, so that
			// end of the move stays where the prop is.
			endLoc = propTransform.transform.position;
			endRot = propTransform.transform.rotation;
		}
		else
		{
			endLoc = destination.position;
			endRot = destination.rotation;
		}

		if(startPoint == null)
		{
			startLoc = propTransform.transform.position;
			startRot = propTransform.transform.rotation;
		}
		else
		{
			startLoc = startPoint.transform.position;
			startRot = startPoint.transform.rotation;
		}
	}

	void Move()
	{
		if(completion >= 1.0f)
		{
			// We should have no more than being done!
			return;
		}

		float completionRate = 0.0f;
		if(moveMethod == MoveMethod.Timed)
		{
			completionRate = 1.0f / value;
		}
		else
		{
			completionRate = value;
		}

		// Completion can pass 1 on the last frame; both Lerp calls clamp it, so the prop lands
		// exactly on the end pose.
		completion += Time.deltaTime * completionRate;

		if(moveType == MoveType.Location
		   || moveType == MoveType.LocAndRot
		   || moveType == MoveType.LocAndFace)
		{
			// LookAt runs before the position is updated, so the prop faces endLoc from where it
			// stood last frame.
			if(moveType == MoveType.LocAndFace)
			{
				// Look in the direction of endLoc
				propTransform.transform.LookAt(endLoc);
			}

			propTransform.transform.position = Vector3.Lerp(startLoc, endLoc, completion);
		}

		if(moveType == MoveType.Rotation
		   || moveType == MoveType.LocAndRot)
		{
			propTransform.transform.rotation = Quaternion.Lerp(startRot, endRot, completion);
		}
	}

	public override bool IsFinished
	{
		get
		{
			return completion >= 1.0f;
		}
	}

	protected override void PreAction ()
	{
		ExplorableRoomLogic ERL = (Singleton<GameCore>.Instance.CurrentRoomObject as ExplorableRoomLogic);
		Prop prop = ERL.FindProp(propName);
		if(prop != null)
		{
			propTransform = prop.transform;
		}
	}

	public override string ValidityErrors
	{
		get
		{
			string errors = "";
			errors += base.ValidityErrors;
			if(destination == null && startPoint == null)
			{
                errors += "\n[Destination] and [Start Point] are both NULL.";
			}

			if(string.IsNullOrEmpty(propName))
			{
				errors += "\n[Prop Name] is NULL or Empty.";
			}

			return errors;
		}
	}
}
