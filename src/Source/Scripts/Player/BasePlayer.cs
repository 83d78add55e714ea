/*
 * Walks a character along A* paths and drives its avatar animation. PathFind builds an ABPath. The
 * path's callback goes to OnPathComplete by default, and AssignNewPath then applies modifiers and
 * stores the waypoints. Every Update, DoLocomotion takes waypoints in order, eases height between
 * them, turns toward the movement or toward a requested facing, and steps forward. Subclasses can
 * change the speed through SpeedModifier and watch each step through OnMove.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class BasePlayer : MonoBehaviour
{
	private Path currentPath;
	public VisualAvatar avatar;
	private float moveSpeed;
	private Transform speechPoint;
	protected Vector3 targetRotation = Vector3.zero;
	protected Vector3 targetPosition;
	protected bool forceRotationUpdate;
	protected List<Vector3> path = new List<Vector3>();
	protected Vector3 prevPath = Vector3.zero;
	protected Vector3 holdMoveDirection = Vector3.zero;
	private static Vector3 pathOffset = new Vector3(0f, -0.15f, 0f);
	protected static StartEndModifier statEndMod = new StartEndModifier
	{
		exactEndPoint = StartEndModifier.Exactness.ClosestOnNode,
		useGraphRaycasting = true
	};

	private Vector3 hitPosition;
	protected float distToNextPoint;
    protected Transform cachedTransform;
	private FunnelModifier fMod;

    public bool IsPathFinding
    {
        get;
        private set;
    }

    public bool IsCalculatingPath
	{
		get

		{
			return currentPath != null;
		}
	}

	public bool IsMoving
	{
		get
		{
			// Counts as moving only when at least about 0.32 units from the target and the speed
			// is above 0.01.
			return (cachedTransform.position - targetPosition).sqrMagnitude >= 0.1f && moveSpeed > 0.01f;
		}
	}

	public Vector3 position
    {
        get { return cachedTransform.position; }
        set { cachedTransform.position = value; }
    }

	public Transform SpeechPoint
	{
		get
		{
			if (speechPoint == null)
			{
				SpeechPoint componentInChildren = GetComponentInChildren<SpeechPoint>();
				if (componentInChildren != null)
				{
					speechPoint = componentInChildren.transform;
				}
			}
			return speechPoint;
		}
	}

	virtual protected float SpeedModifier()
	{
		return 1f;
	}

	virtual protected void Awake()
	{
        cachedTransform = transform;
    }

    virtual protected void Start()
	{
		// pathOffset is negative in Y, so the initial target is 0.15 above the start.
		targetPosition = cachedTransform.position - pathOffset;
		prevPath = targetPosition;
	}

	public void DisableLocomotion()
	{
		LocomotionDisabled = true;
	}

	public void EnableLocomotion()
	{
		LocomotionDisabled = false;
	}

	public bool LocomotionDisabled { get; protected set; }

	virtual protected void Update()
	{
		DoLocomotion();
	}

	protected void DoLocomotion()
	{
		if (LocomotionDisabled)
		{
			return;
		}
		Vector3 nextPoint = targetPosition;
        float distanceToTarget = Vector3.Distance(targetPosition, position);

        if (path.Count > 0)
        {
			nextPoint = path[0];

			// A waypoint counts as reached when the closest point on the segment from prevPath is
			// within √0.125 (about 0.35 units) of it. The next segment's length is then stored for
			// the height easing.
			Vector3 nearestPoint = AstarMath.NearestPointStrict(prevPath, cachedTransform.position, nextPoint);
			float distFromNextPoint = (nextPoint - nearestPoint).sqrMagnitude;
			
			if (distFromNextPoint < 0.125f)
			{
				prevPath = position;
				path.RemoveAt(0);
				if (path.Count > 0)
				{
					nextPoint = path[0];
					distToNextPoint = (path[0] - prevPath).magnitude;
				}
				else
				{
					OnCompletedPath();
					distToNextPoint = 0f;
				}
			}
		}
		Vector3 moveDir = nextPoint - cachedTransform.position;
		float remainingDist = moveDir.magnitude;
		Vector3 newPosition = cachedTransform.position;
		// The height follows the remaining share of the segment: with a 4 unit segment and 1 unit
		// left, Y is three quarters of the way to the next point.
		if (distToNextPoint > 0f)
		{
			newPosition.y = Mathf.Lerp(nextPoint.y, prevPath.y, remainingDist / distToNextPoint);
		}
		else
		{
			newPosition.y = Mathf.Lerp(newPosition.y, nextPoint.y, Time.smoothDeltaTime * 50f);
		}
		// Falls off over the last stretch: 0.8 units from the target gives 0.55, and within 0.25
		// it gives 0, so the character stops.
		moveSpeed = Mathf.Clamp((targetPosition - newPosition).magnitude - 0.25f, 0f, 1f);
		float animSpeed = 0f;
		if (moveSpeed > 0.01f)
		{
			Vector3 cross = Vector3.Cross(cachedTransform.forward, moveDir.normalized);
			// Signed angle between facing and movement, with the sign taken from the cross
			// product's Y.
			animSpeed = Vector3.Angle(cachedTransform.forward, moveDir.normalized) * ((cross.y < 0f) ? -1 : 1);
		}
		float animWalk = (distanceToTarget > 0.3f) ? 7f : 0f;

		if (avatar)
		{
			avatar.DoLocomotion(animWalk, animSpeed);
		}
		
		float targetYaw = 0f;
		bool setTargetRot = false;
		bool setPos = false;
		if (moveSpeed > 0.01f)
		{
			targetYaw = Quaternion.LookRotation(moveDir).eulerAngles.y;
			setTargetRot = true;
			setPos = true;
		}
		else if (path.Count == 0)
		{
			// A zero targetRotation means no facing was requested, unless forceRotationUpdate is
			// set and the angles still differ.
			if (targetRotation.sqrMagnitude > 0f || (forceRotationUpdate && (cachedTransform.eulerAngles - targetRotation).sqrMagnitude > 0.1f))
			{
				targetYaw = targetRotation.y;
				setTargetRot = true;
			}
		}
		if (setTargetRot)
		{
			cachedTransform.eulerAngles = new Vector3(cachedTransform.eulerAngles.x, Mathf.LerpAngle(cachedTransform.eulerAngles.y, targetYaw, Time.smoothDeltaTime * 12f), cachedTransform.eulerAngles.z);
		}
		if (setPos)
		{
			// The step is not limited to the remaining distance; speed is 5.5 units per second
			// times SpeedModifier.
			newPosition += moveDir.normalized * Time.smoothDeltaTime * 5.5f * SpeedModifier();
		}
		OnMove(position, newPosition);
		Debug.DrawLine(position, newPosition, Color.blue, 5f);
        
        cachedTransform.position = newPosition;
    }

	protected virtual void OnMove(Vector3 prev, Vector3 curr)
	{
	}

	virtual public void StopAvatar()
    {
        IsPathFinding = false;
		// Setting the target to the current position drops moveSpeed to 0 on the next frame.
		targetPosition = position;
		path.Clear();
	}

	virtual public void Emote(string EmotionType, string resourcePath = "")
	{		
		StopAvatar();
		switch (EmotionType)
		{
			case "SHRUG":
                avatar.action = new VisualAvatar.AvatarAction { customController = Resources.Load("Animations/Emotes/PlayerEmoteAngry") as RuntimeAnimatorController };
                break;
			case "BECKON":
                avatar.action = new VisualAvatar.AvatarAction { customController = Resources.Load("Animations/Emotes/PlayerEmoteBeckon") as RuntimeAnimatorController };
                break;
			case "DANCE":
                avatar.action = new VisualAvatar.AvatarAction { customController = Resources.Load("Animations/Emotes/PlayerEmoteDance") as RuntimeAnimatorController };
                break;
			case "WAVE":
                avatar.action = new VisualAvatar.AvatarAction { customController = Resources.Load("Animations/Emotes/PlayerEmoteWave") as RuntimeAnimatorController };
                break;
			default:
				// Names that are not listed load resourcePath; with an empty path, only the stop
				// happens.
				if (resourcePath != "")
                {
                    avatar.action = new VisualAvatar.AvatarAction { customController = Resources.Load(resourcePath) as RuntimeAnimatorController };
                }
				break;
		}
	}

	public void Speak(string message, DialogOptions.Originator originator = DialogOptions.Originator.npc)
	{
		if (avatar == null)
		{
			Debug.LogWarning("Player with missing Avatar trying to chat!");
			return;
		}
        UIGamePanelManager.Instance.PlayerChatBubble(message, this, originator);
    }

	public void RotateTo(Vector3 eulerAngles)
	{
		targetRotation = eulerAngles;
	}

	public void RotateToFace(Transform target)
	{
		// LookAt is used only to work out the facing and is then undone, so DoLocomotion turns the
		// character gradually.
		Vector3 localEulerAngles = cachedTransform.localEulerAngles;
		transform.LookAt(target, Vector3.up);
		targetRotation = cachedTransform.eulerAngles;
        cachedTransform.eulerAngles = localEulerAngles;
	}

	public void MoveToTarget(Transform target)
	{
		// No path is built; DoLocomotion walks straight toward this point.
		targetPosition = target.position;
		targetRotation = target.eulerAngles;
	}

	public void SnapToTarget(Transform target)
	{
		targetPosition = target.position;
		targetRotation = target.eulerAngles;
		position = targetPosition;
		transform.rotation = Quaternion.Euler(targetRotation);
	}

	// complex callback delegate for path exclusively
    public void PathFind(Vector3 pos, Vector3 rot, bool forceRotationUpdate, Ray ray, OnPathComplexDelegate callback)
    {
        // rot and forceRotationUpdate are only passed to the callback here, not stored as the
        // facing.
        PathFind(pos, (p) => { callback(p, rot, forceRotationUpdate, ray); });
    }

	public void PathFind(Vector3 pos, Vector3 rot, bool forceRotationUpdate = false, OnPathDelegate callbackOverride = null)
	{
		targetRotation = rot;
		this.forceRotationUpdate = forceRotationUpdate;
		PathFind(pos, callbackOverride);
	}

	private void PathFind(Vector3 pos, OnPathDelegate callbackOverride = null)
	{
		this.hitPosition = pos;
		float distance = (pos - this.cachedTransform.position).magnitude;
		// Targets closer than 0.1 are ignored and IsPathFinding stays unchanged.
		if (distance < 0.1f)
		{
			return;
		}
		if (ExplorableRoomLogic.instance)
		{
			ABPath abpath = ABPath.Construct(this.cachedTransform.position, pos, delegate(Path calculatedPath)
			{
				// The current path is cleared only if this result is still the latest request, so
				// an older path finishing late does not hide a newer one.
				if (this.currentPath == calculatedPath)
				{
					this.currentPath = null;
				}
				if (callbackOverride != null)
				{
					callbackOverride(calculatedPath);
				}
				else
				{
					this.OnPathComplete(calculatedPath);
				}
			});
			this.currentPath = abpath;
			// The second argument is true only for a LocalPlayer.
			AstarPath.StartPath(this.currentPath, this is LocalPlayer);
		}
		else
		{
			Debug.LogWarning("Can't pathfind- no world logic component exists");
			// Without world logic there is no path, so the character walks straight, easing height
			// over the whole distance.
			this.prevPath = this.cachedTransform.position;
			this.targetPosition = pos;
			this.distToNextPoint = distance;
		}
		IsPathFinding = true;
		this.holdMoveDirection = Vector3.zero;
    }

	public virtual void OnPathComplete(Path _p)
	{
        // A destroyed Unity object compares equal to null, so late callbacks are dropped.
        if (this == null)
        {
			return;
        }
		var abpath = _p as ABPath;
		if (abpath == null)
		{
			throw new Exception("This function only handles ABPaths, do not use special path types");
		}
		if (abpath.error)
		{
			return;
		}
		Debug.DrawLine(abpath.startPoint, abpath.endPoint, Color.gray, 5f);
        AssignNewPath(abpath);
    }

    public void AssignNewPath(ABPath p)
    {
		SetPathingModifiers(p);

		path = p.vectorPath;
		if (path.Count > 1)
		{
			// Removes each point lying within 0.2 of the one after it. Example: points 0.1 apart
			// collapse until a gap of at least 0.2 remains.
			for (int i = 0; i < path.Count - 1; i++)
            {
                while (Vector3.Distance(path[i], path[i + 1]) < 0.2f)
                {
                    path.RemoveAt(i);
                    if (i >= path.Count - 1)
                    {
                        break;
                    }
                }
            }
			// holdMoveDirection records the final segment's direction when the path covers more
			// than 0.25.
			if ((path[path.Count - 1] - path[0]).magnitude > 0.25f)
			{
				holdMoveDirection = (path[path.Count - 1] - path[path.Count - 2]).normalized;
			}
			if (path.Count > 1)
			{
				path.RemoveAt(0);
			}
		}
		prevPath = cachedTransform.position;
		// Expects the modified path to keep at least one point.
		targetPosition = path[path.Count - 1];
		distToNextPoint = (path[0] - prevPath).magnitude;
	}

	public void SetPathingModifiers(ABPath p)
	{
        // One static modifier, shared by all players, snaps the end to the closest point on its
        // node. The funnel modifier is added to this object only once.
        statEndMod.Apply(p);
        if (this.fMod == null)
        {
            this.fMod = base.gameObject.AddComponent<FunnelModifier>();
        }
        this.fMod.Apply(p);
    }

	protected virtual void OnCompletedPath()
	{
		IsPathFinding = false;
	}

	virtual public void ChangeAvatar(string newAvatar)
    {
		Debug.Log("Calling to change avatar to " + newAvatar + " (previous " + avatar.avatarConfig + ")");
        avatar.ChangePc(newAvatar, false);
	}

	public void OnDrawGizmos()
	{
		if (path != null)
		{
			for (int i = 0; i < path.Count; i++)
			{
				if (i == 0)
				{
					Gizmos.color = Color.cyan;
					Gizmos.DrawSphere(prevPath, 0.15f);
					Gizmos.DrawLine(prevPath, path[i]);
				}
				else
				{
					Gizmos.color = Color.yellow;
					Gizmos.DrawSphere(path[i], 0.15f);
					Gizmos.DrawLine(path[i], path[i - 1]);
				}
			}
		}
	}
}
