using InteractionSystem.Actions;
using UnityEngine;
using CinemaDirector;

/// <summary>
/// Moves a game object to a point over time.
/// </summary>
[CutsceneItem("GameObject", "MoveToPoint", CutsceneItemGenre.GlobalItem)]
public class ActionMoveToPoint : InteractionSystem.Actions.Action
{
	///<summary>
	/// The transform to modify.
	/// </summary>
	public GameObject Target;
	/// <summary>
	/// In Timed mode value is the seconds for the whole move. In Speed mode it is the fraction of
	/// the move covered per second. For example, Timed with 2 adds deltaTime * 0.5 each frame.
	/// </summary>
	public float value = 1.0f;		// Total time or speed it takes to move
    private bool updating;
	public Transform destination;
	public Transform startPoint;
	private Vector3 startLoc = Vector3.zero;
	private Quaternion startRot = new Quaternion(0,0,0,0);
	private Vector3 endLoc = Vector3.zero;
	private Quaternion endRot = new Quaternion(0,0,0,0);

	public enum MoveMethod {Speed, Timed}
	public MoveMethod moveMethod;

	public enum MoveType {Location, Rotation, LocAndRot, LocAndFace}
	public MoveType moveType;

	private float completion;

	protected override void DoActionImpl(InteractionContext context)
	{
		Setup();		
	}

	void Update()
	{
		// updating stays true after the move ends. Move itself returns once completion reaches 1.
		if(updating)
			Move();
	}

	void Setup()
	{
		updating = true;
		completion = 0.0f;	// Always start from beginning

		// With no Target the move counts as complete at once, so IsFinished is true and Move does
		// nothing.
		if (Target == null) {
			completion = 1.0f;
			return;
		}

		// Fill in missing destination data
		if (destination == null) {
			// With no destination the end is the Target's current pose, so only a start point
			// gives motion.
			endLoc = Target.transform.position;
			endRot = Target.transform.rotation;
		} else {
			endLoc = destination.position;
			endRot = destination.rotation;
		}
		
		// Fill in missing start point data
		if (startPoint == null) {
			startLoc = Target.transform.position;
			startRot = Target.transform.rotation;
		} else {
			startLoc = startPoint.transform.position;
			startRot = startPoint.transform.rotation;
		}
	}

	void Move()
	{
		if(completion >= 1.0f)
			return;
		
		float inc = 0;
		
		if(moveMethod == MoveMethod.Timed) 
			inc = (1 / value);
		else 
			inc = value;
		
		// completion can pass 1 on the last frame. Lerp clamps t to 1, so the Target lands exactly
		// on endLoc and endRot.
		completion += Time.deltaTime * inc;

		// If location calc and set position
		if(moveType == MoveType.Location || moveType == MoveType.LocAndRot || moveType == MoveType.LocAndFace) {
			// LookAt runs every frame before the position update, keeping the Target turned toward
			// endLoc.
			if(moveType == MoveType.LocAndFace) 
				Target.transform.LookAt(endLoc);
		
			Target.transform.position = Vector3.Lerp(startLoc, endLoc, completion); 
		}
		
		// If rotation calc and set it
		if(moveType == MoveType.Rotation || moveType == MoveType.LocAndRot) 
			Target.transform.rotation = Quaternion.Lerp(startRot, endRot, completion);
	}

	/// <summary>
	/// Gets a value indicating whether this instance is finished.
	/// </summary>
	public override bool IsFinished
	{
		get { return completion >= 1.0f; }
	}
	
	/// <summary>
	/// Returns an error message if the action has not been set up correctly.
	/// </summary>
	public override string ValidityErrors
	{
		get {
			string strErr = "";
			strErr += base.ValidityErrors;
			
			if (Target == null)
				strErr += "[Target] has not been assigned.\n";
			
			if (destination == null && startPoint == null )
				strErr += "[Destination] and [Start Point] have not been assigned.\n";
			
			return strErr;
		}
	}
}
