/*
 * Turns the local player's clicks, touches and inventory drops into pathfinding, item use and prop
 * interaction, and keeps the server informed of level, profession and movement target. NGUI press
 * and drop callbacks only set flags; each Update, HandleInput reads and clears them and calls
 * AttemptPathFind. AttemptPathFind raycasts for a prop, for the player itself or for the navmesh,
 * and passes OnLocalPlayerPathfindCalcComplete to PathFind. That callback validates the path,
 * trims its end near a prop, or falls back to the furthest walkable point. When the path finishes,
 * OnCompletedPath runs the target prop's triggers with the cached item; a lock count blocks both
 * pathing and interaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Ace.Framework;
using Sfs2X.Entities.Variables;
using Pathfinding;
using Sfs2X.Requests;
using InteractionSystem.Actions;
using InteractionSystem.Conditions;
using InteractionSystem.Manager;
using InteractionSystem.Triggers;
using QuestSystem;
using Requests;
using UI;
using Tracking;

public class LocalPlayer : NetworkedPlayer 
{
	/// <summary>
	/// Mask for the click raycast that looks for props in AttemptPathFind.
	/// </summary>
	public LayerMask layerMask;
	/// <summary>
	/// Mask used by HasSelectedRemotePlayer to detect taps and right clicks on other players.
	/// </summary>
	public LayerMask remotePlayerMask;
	/// <summary>
	/// Mask used to detect a click on the local player's own collider while an item is held, which
	/// uses the item on self.
	/// </summary>
	public LayerMask playerLayer;

	/// <summary>
	/// The badge prefab and the four profession icons are only copied into the AvatarImage
	/// component created in Start.
	/// </summary>
	public GameObject avatarBadgePrefab;

	public Sprite iconMechanic;
	public Sprite iconScholar;
	public Sprite iconSoldier;
	public Sprite iconMedic;

	[HideInInspector]
	public FootstepEffectsController FootParticleController;

	/// <summary>
	/// Prefab spawned by SpawnParticle at a clicked ground point.
	/// </summary>
	public GameObject WalkParticle;

	/// <summary>
	/// Nesting count: Lock adds one and Unlock removes one, never going below zero. Any value above
	/// zero stops AttemptPathFind and the prop actions in OnCompletedPath.
	/// </summary>
	protected int locklevel;
	/// <summary>
	/// Set by AttemptPathFind when a click hits a prop, and read by OnCompletedPath on arrival. It
	/// is cleared when the path to it fails and after an interaction.
	/// </summary>
	protected Prop targetProp;

	/// <summary>
	/// Timestamps start at -99 so the first interval checks against Time.time pass at once.
	/// </summary>
	float lastPressTime = -99;
	float lastClickTime = -99;
	/// <summary>
	/// Minimum gap in seconds between click path requests, also applied to every AttemptPathFind
	/// call.
	/// </summary>
	float clickRate = 0.1f;
    /// <summary>
    /// While holding, a new path may be requested after 0.1 s only if the ground or pointer angle
    /// changed. After 0.2 s it is requested anyway, and while a path is already running the press
    /// must be older than 0.4 s.
    /// </summary>
    float frequentHoldRate = 0.1f;
    float holdRate = 0.2f;
	float dragRate = 0.4f;
	float lastAttemptedPathfind = -99;
	/// <summary>
	/// While holding, the target is sent to the server at most once per second.
	/// </summary>
	float sendPathFindOnHoldRate = 1f;

	/// <summary>
	/// Set by OnDrop for a dragged inventory item; HandleInput consumes it and resets it in the
	/// same frame.
	/// </summary>
	bool mouseDrop;
    /// <summary>
    /// Remembers that the left button was held, so the first frame after release can send a final
    /// target.
    /// </summary>
    bool mouseWasHold;
	
	/// <summary>
	/// Screen position at the last path request, used as the reference for
	/// CalculateDragRotationDelta.
	/// </summary>
	Vector3 mousePos;

	/// <summary>
	/// Item taken from the inventory selection to use on a prop or on self. Null means a plain
	/// interaction.
	/// </summary>
	Item.UserItem cachedItem;

	/// <summary>
	/// The Down flags are true only for the frame of a new press and are cleared by HandleInput.
	/// The Hold flags stay true until release.
	/// </summary>
	bool leftMouseDown;
	bool leftMouseHold;
    bool wasLeftMouseDown;

	bool rightMouseDown;
	bool rightMouseHold;

	bool menuShowing = false;

	/// <summary>
	/// Time of the last throttled target sync during a hold.
	/// </summary>
	float lastPathFindSent;

	/// <summary>
	/// Walked distance not yet reported to tracking, kept below one unit by OnMove.
	/// </summary>
	float distTravelledSinceLastTrack = 0;

	protected override void Awake()
	{
		base.Awake ();

		// Added in Awake so the footstep controller exists before any Start runs.
		FootParticleController = gameObject.AddComponent<FootstepEffectsController> ();
	}

	protected override void Start()
	{
		// The local user is assigned before base.Start runs.
		user = GameCore.Instance.LocalUser;

		base.Start ();

		// Level and profession are pushed once here; later changes arrive through the
		// subscriptions made in OnEnable.
		GameCore.Instance.PlayerAvatarConfig = AvatarConfig.ParseConfig(avatar.avatarConfig);
		SendPlayerLevelUpdate(StatsManager.Instance.CurrentLevel);
		Debug.Log("Sending profession update: " + StatsManager.Instance.CurrentProfression);
		SendPlayerProfessionUpdate(StatsManager.Instance.CurrentProfression);

		// The avatar image is created at runtime and given the badge prefab and profession icons
		// from this component's fields.
		AvatarImage avatarImage = gameObject.AddComponent<AvatarImage> ();
		avatarImage.avatarBadgePrefab = avatarBadgePrefab;

		avatarImage.iconMechanic = iconMechanic;
		avatarImage.iconScholar = iconScholar;
		avatarImage.iconSoldier = iconSoldier;
		avatarImage.iconMedic = iconMedic;
	}

    /// <summary>
    /// Banter panel opened for the player's own chatter. AttemptPathFind hides it on every new
    /// move, and OnCompletedPath only opens new player chatter while it is null.
    /// </summary>
    public UIBanterPanel PropDialog {  get; set;  }

	void OnEnable()
	{
		// These subscriptions are paired with the unsubscriptions in OnDisable, which first checks
		// StatsManager.Exists.
		StatsManager.Instance.LevelUpEventLevel.Subscribe(this.SendPlayerLevelUpdate);
		StatsManager.Instance.LevelUpEventProfession.Subscribe(this.SendPlayerProfessionUpdate);
	}

	void OnDisable()
	{
		if (StatsManager.Exists)
		{
			StatsManager.Instance.LevelUpEventLevel.Unsubscribe(this.SendPlayerLevelUpdate);
			StatsManager.Instance.LevelUpEventProfession.Unsubscribe(this.SendPlayerProfessionUpdate);
		}
	}

	/// <summary>
	/// Sends the level as an integer user variable, then applies it locally through ChangeLevel.
	/// </summary>
	void SendPlayerLevelUpdate(int level)
	{
		GameCore.Instance.SendUserVariableUpdate("level", level, VariableType.INT);
		ChangeLevel(level);
	}

	/// <summary>
	/// The profession enum goes to the server as its integer value, then is applied locally.
	/// </summary>
	void SendPlayerProfessionUpdate(StatsManager.Profession prof)
	{
		GameCore.Instance.SendUserVariableUpdate("profession", (int)prof, VariableType.INT);
		ChangeProfession(prof);
	}

	/// <summary>
	/// Movement speed is scaled by the character speed stat modifier.
	/// </summary>
	protected override float SpeedModifier() 
	{
		return StatsManager.Instance.GetStatModifier(StatsManager.Stat.CharSpeed);
	}

	/// <summary>
	/// Only a drop made while an inventory item is selected by dragging, not by clicking, counts.
	/// The flag is acted on in the next HandleInput.
	/// </summary>
	void OnDrop(GameObject go)
	{
		print ("On player DROP!");

		if (!InventoryPanelTouchManager.Instance.IsItemSelected)
			return;

		if (InventoryPanelTouchManager.Instance.SelectedByClick)
			return;
			
		mouseDrop = true;
	}

    private bool isDown = false;

	RaycastHit _touchHoldRemotePlayerHitObj;

	/// <summary>
	/// On touch, a press that lands on a remote player is routed as a right press, and a release
	/// goes to whichever button is held. On desktop, NGUI touch id -2 is the right button and -1 or
	/// 0 is the left; any other id is ignored.
	/// </summary>
	void OnPress(bool down)
	{
        // Kept so HandleInput only counts a secondary action while the pointer is pressed.
        isDown = down;
		if (Utils.IsTouch)
			if (down ? HasSelectedRemotePlayer(out _touchHoldRemotePlayerHitObj) : rightMouseHold)
				RightMousePressed(down);
			else
				LeftMousePressed(down);
		else
		{
			switch (UICamera.currentTouchID)
			{
				case -2:
				{
					RightMousePressed(down);
					return;
				}
				case -1:
				case 0:
				{
					LeftMousePressed(down);
					return;
				}
			}
		}
	}

	/// <summary>
	/// A down event only counts as a new press when the button was not already held, so repeated
	/// down events do not start new clicks. The press time feeds the drag checks.
	/// </summary>
	void LeftMousePressed(bool down)
	{
		if (down)
		{
			leftMouseDown = !leftMouseHold;
			leftMouseHold = true;
			lastPressTime = Time.time;
		}
		else
		{
			leftMouseHold = false;
			leftMouseDown = false;
		}
	}

	/// <summary>
	/// Same press and release bookkeeping as the left button, for the right button.
	/// </summary>
	void RightMousePressed(bool down)
	{
		if (down)
		{
			rightMouseDown = !rightMouseHold;
			rightMouseHold = true;
			lastPressTime = Time.time;
		}
		else
		{
			rightMouseHold = false;
			rightMouseDown = false;
		}
	}

	/// <summary>
	/// Fakes a fresh left click while an item is selected, so the next HandleInput takes the item
	/// branch of HandleOnLeftMousePressed.
	/// </summary>
	public void FakeItemClick()
	{
		if (!InventoryPanelTouchManager.Instance.IsItemSelected)
			return;
	
		leftMouseDown = true;
		leftMouseHold = false;
	}

	/// <summary>
	/// Runs the OnDrop checks and reports whether the drop was accepted. The drop itself is
	/// processed in the next Update.
	/// </summary>
	public bool FakeDrop()
	{
		OnDrop (null);
		return mouseDrop;
	}
	
	/// <summary>
	/// Base movement updates first, then this frame's input is handled.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		HandleInput();
	}

	public bool IsLocked { get { return locklevel > 0;} }

	public void Lock()
	{
		++locklevel;
		Debug.LogWarning ("[LOCAL_PLAYER] - Player Lock [" + locklevel.ToString () + "]");
	}
	
	/// <summary>
	/// Besides lowering the count, this resets the target position and rotation to the current ones
	/// and clears the path, so the player stops where it stands.
	/// </summary>
	public void Unlock()
	{
		locklevel--;
		locklevel = Mathf.Max(0, locklevel);

        targetPosition = position;
		targetRotation = transform.rotation.eulerAngles;
		path.Clear ();

        Debug.LogWarning("[LOCAL_PLAYER] - Player Unlock [" + locklevel.ToString() + "]");
	}

    /// <summary>
    /// Drops every nested lock at once and stops the player the same way Unlock does.
    /// </summary>
    public void ForceUnlock()
    {
        locklevel = 0;

        targetPosition = position;
        targetRotation = transform.rotation.eulerAngles;
        path.Clear();

        Debug.LogWarning("[LOCAL_PLAYER] - Player Force Unlock [" + locklevel.ToString() + "]");
    }

	/// <summary>
	/// Applies Lock or Unlock after the delay, 0.15 s by default, through a coroutine.
	/// </summary>
	[Obsolete("This should no longer be used, if an issue is found then it should be traced back to its source and resolved properly")]
	public void DelayLock(bool isLocked, float delay = 0.15f)
	{
		StartCoroutine(DelayLockCoroutine(isLocked, delay));
	}

	[Obsolete("This should no longer be used, if an issue is found then it should be traced back to its source and resolved properly")]
	IEnumerator DelayLockCoroutine(bool isLocked, float delay = 0.15f)
	{
        yield return new WaitForSeconds(delay);

		Debug.LogError ("[LOCAL_PLAYER] - Delay Lock Coroutine [" + locklevel.ToString() + "]");

		if (isLocked)
			Lock();
		else
			Unlock();
	}

	/// <summary>
	/// Handles at most one action per frame, in this order: a drop, a new left press (unless a
	/// secondary action is occurring), a new right press, or else hold handling. The one-frame
	/// flags are cleared afterwards.
	/// </summary>
	void HandleInput()
	{
		bool playerSecondaryAction = isDown && InputManager.Instance.HasSecondaryActionOccurred();
		if (mouseDrop)
		{
			if(InventoryPanelTouchManager.Instance.IsItemSelected)
			{
				// The dragged item becomes cachedItem and the selection is cleared. The call with
				// propOnly means a drop that hits neither a prop nor the player does not move the
				// player.
				cachedItem = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
				InventoryPanelTouchManager.Instance.Deselect();
			}
			else
			{
				cachedItem = null;
			}
			AttemptPathFind(true, true);					
			mousePos = Input.mousePosition;
		}
		else if(leftMouseDown && !playerSecondaryAction)
			HandleOnLeftMousePressed();
		else if(rightMouseDown)
			if (Utils.IsTouch)
				ShowPlayerInfoPanel(ref _touchHoldRemotePlayerHitObj);
			else
				HandleOnRightMousePressed();
		else
			OnHandleMouseHeld();

		mouseDrop = false;
		leftMouseDown = false;
		// On touch the right-press flag stays set, so the info-panel branch repeats each frame
		// until RightMousePressed(false) clears it.
		if (!Utils.IsTouch)
			rightMouseDown = false;
    }

    /// <summary>
    /// Each frame's step is added up, and every full unit reports one WalkDistance activity and
    /// keeps the remainder. For example, steps of 0.7 then 0.6 give 1.3, one report, and 0.3
    /// carried over. A single call reports at most once.
    /// </summary>
    protected override void OnMove(Vector3 prev, Vector3 curr)
    {
        distTravelledSinceLastTrack += Vector3.Distance(prev, curr);
        if (distTravelledSinceLastTrack >= 1)
        {
            Singleton<TrackingManager>.Instance.OnActivity(ActivityType.WalkDistance);
            distTravelledSinceLastTrack--;
        }
    }

    /// <summary>
    /// Handles on left mouse pressed.
    /// Will attempt to path find to the given location if not too soon
    /// since last click.
    /// </summary>
    void HandleOnLeftMousePressed()
	{
		// A click with a selected item skips the click-rate check and tries only props or self.
		// Otherwise the click must be more than clickRate after the last one and no path may be
		// calculating.
		if(InventoryPanelTouchManager.Instance.IsItemSelected)
		{
			if(InventoryPanelTouchManager.Instance.IsScanningSceneWithItem)
			{
				InventoryPanelTouchManager.Instance.LockSelectedItemToPointer();
			}
			
			cachedItem = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
			InventoryPanelTouchManager.Instance.Deselect();
			AttemptPathFind(true, true);			
		}
		else if(Time.time - lastClickTime > clickRate && !IsCalculatingPath)
		{	
			cachedItem = null;			
			AttemptPathFind(true);
			lastClickTime = Time.time;
			mousePos = Input.mousePosition;
		}
	}

	/// <summary>
	/// Casts up to 100 units from the pointer against remotePlayerMask; the hit is returned for the
	/// info panel.
	/// </summary>
	bool HasSelectedRemotePlayer(out RaycastHit hitObject)
	{
		return (Physics.Raycast (Camera.main.ScreenPointToRay (Input.mousePosition), out hitObject, 100, remotePlayerMask));
    }

	void HandleOnRightMousePressed()
	{
		RaycastHit hitObject;
		if(HasSelectedRemotePlayer(out hitObject))
			ShowPlayerInfoPanel(ref hitObject);
    }

	/// <summary>
	/// Does nothing when the hit object has no RemotePlayer component.
	/// </summary>
	void ShowPlayerInfoPanel(ref RaycastHit hitObject)
	{
		RemotePlayer clickedPlayer = hitObject.transform.gameObject.GetComponent<RemotePlayer>();
		if(clickedPlayer)
			clickedPlayer.CreatePlayerInfoPanel();
    }

	/// <summary>
	/// Angle in degrees between the pointer's offset from screen centre at the last request and its
	/// offset now. A pointer that moved from right of centre to straight above gives 90.
	/// </summary>
	float CalculateDragRotationDelta()
	{
		var middlePoint = new Vector2 (Screen.width, Screen.height) * 0.5f;
		var oldMouseVector = mousePos - (Vector3)middlePoint;
		var newMouseVector = Input.mousePosition - (Vector3)middlePoint;

		return Vector3.Angle(oldMouseVector, newMouseVector);
	}

	/// <summary>
	/// Pushes the pointer out to at least 12% of the screen width from the centre, in the same
	/// direction. With a width of 1000, a point 50 px right of centre becomes 120 px right. At the
	/// exact centre the direction is zero and the point stays put.
	/// </summary>
	static Vector2 GetMousePositionNotNearCenter()
	{
		float distance = 0.12f * Screen.width;
		var middlePoint = new Vector2 (Screen.width, Screen.height) * 0.5f;
		Vector3 mousePos = (Vector2)Input.mousePosition;
		if (Vector3.Distance (mousePos, middlePoint) < distance)
			mousePos = (Vector3)middlePoint + (mousePos - (Vector3)middlePoint).normalized * distance;
		return mousePos;
	}

	/// <summary>
	/// Called every frame when left mouse or right mouse are held.
	/// </summary>
	void OnHandleMouseHeld()
	{
		//send path finding. Only send mouse end point or faster led to many incidents of random movement.
		if (leftMouseHold)
		{
			// While holding, re-pathing needs either no active path or a press older than
			// dragRate, and no path calculation in progress.
			if (Time.time - lastPressTime > dragRate || !IsPathFinding)
			{
				if (!IsCalculatingPath)
				{
                    // A request becomes valid more than 0.2 s after the last click. Between 0.1
                    // and 0.2 s it is valid only if the navmesh one holdMoveDirection step ahead
                    // is more than 0.25 above or below the player, or the pointer swung more than
                    // 4 degrees around the centre.
                    var validClick = Time.time - lastClickTime > holdRate;

					if (Time.time - lastClickTime > frequentHoldRate)
					{
						RaycastHit hit;
                        if (!validClick && holdMoveDirection != Vector3.zero && ExplorableRoomLogic.instance.RayCastNavmesh(new Ray(position + holdMoveDirection, Vector3.down), 1, position, out hit, false))
                            validClick = Mathf.Abs(position.y - hit.point.y) > 0.25f;

						if (!validClick)
							validClick = CalculateDragRotationDelta() > 4;	
					}

					if (validClick)
					{
						// Hold requests never interact and use the off-centre ray.
						AttemptPathFind(false, false, true);					
						lastClickTime = Time.time;
						mousePos = Input.mousePosition;

                        // The server target is sent at most once per sendPathFindOnHoldRate while
                        // the hold continues.
                        if (Time.time - lastPathFindSent > sendPathFindOnHoldRate)
                        {
                            SendPathFind();
                            lastPathFindSent = Time.time;
                        }
					}
				}
			}

			mouseWasHold = true;
        }
        else if(mouseWasHold)
        {
            // On the first frame after a hold ends, the final target is sent. A drag longer than
            // dragRate also gets one last ordinary path request, which spawns the walk particle.
            mouseWasHold = false;

            SendPathFind();
            if (Time.time - lastPressTime > dragRate && !IsCalculatingPath)
            {
                AttemptPathFind(false);
            }
        }

        // Cleared after every hold check, so a direction only affects the check in the frame it
        // was set.
        holdMoveDirection = Vector3.zero;
	}
	
	/// <summary>
	/// interact allows prop and self-use hits, propOnly stops after those checks, and hold re-aims
	/// the ray away from the screen centre and skips the particle.
	/// </summary>
	void AttemptPathFind(bool interact, bool propOnly = false, bool hold = false)
	{
		if (IsLocked)
		{
			return;
		}

		if (Camera.main == null)
		{
			Debug.LogError("[LOCAL_PLAYER] Main camera missing when trying to path find");
			return;
		}
		
		// This throttle is shared by every caller, so any two requests less than 0.1 s apart drop
		// the second one.
		if (Time.time - lastAttemptedPathfind < clickRate)
			return;
		
		lastAttemptedPathfind = Time.time;

        if (PropDialog != null)
            PropDialog.Hide();

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		// Starting the ray 5 units along its direction ignores colliders closer than that to the
		// camera.
		ray.origin = ray.GetPoint(5);

		// the target prop that we're going to interact with
		targetProp = null;
		RaycastHit hitInfo;
       
        if (interact && Physics.Raycast(ray, out hitInfo, 100.0f, layerMask))
		{            
			// The prop is looked up from the hit collider up through its parents.
			targetProp = NGUITools.FindInParents<Prop>(hitInfo.collider.transform);
			if (targetProp)
			{
				Vector3 target;
				Vector3 dir;
				//adjust targets so that we get as close as we can
				if (targetProp.customInteractionPoint && targetProp.customInteractionPoint.gameObject.activeInHierarchy)
				{
					// An active custom interaction point supplies both the spot and the facing.
					// Otherwise the target is 1 unit short of the prop on the line from the
					// player. For a player at (0,0,0) and a prop at (4,0,0), the target is
					// (3,0,0), facing +x.
					target = targetProp.customInteractionPoint.position;
					dir = targetProp.customInteractionPoint.rotation.eulerAngles;
				}
				else
				{
					dir = targetProp.transform.position - transform.position;
					dir.Normalize();
					target = targetProp.transform.position - dir;
					dir = Quaternion.LookRotation(dir).eulerAngles;
                }

				PathFind(target, dir, true, ray, OnLocalPlayerPathfindCalcComplete );

                Debug.DrawRay(hitInfo.point, Vector3.up, Color.blue, 5);
                Debug.DrawRay(targetProp.transform.position, Vector3.up, Color.cyan, 5);
                return;
			}
        }

		// If the prop doesn't exist and they are using an item, try to use it on themselves!
		if(cachedItem != null & interact && Physics.Raycast(ray, out hitInfo, 100.0f, playerLayer) && hitInfo.collider.gameObject == gameObject)
		{
			// Clicking on the player's own collider while holding an item uses it on self instead
			// of moving.
			UseItemOnSelf();
			return;
		}

		if ( propOnly )
		{
			return;
		}

		if ( hold )
		{
			// Hold requests aim through a point kept away from the screen centre, so a pointer
			// resting near the player still gives a clear direction.
			ray = Camera.main.ScreenPointToRay(GetMousePositionNotNearCenter());
			ray.origin = ray.GetPoint(5);
		}

		// The navmesh raycast is limited to 100 units and uses the player position; a hit starts a
		// plain walk with no forced rotation.
		if (ExplorableRoomLogic.instance.RayCastNavmesh(ray, 100.0f, position, out hitInfo, true))
		{
			PathFind(hitInfo.point, Vector3.zero, false, ray, OnLocalPlayerPathfindCalcComplete);
		} 

        if(!hold)
		    SpawnParticle(hitInfo.point);
	}

	/// <summary>
	/// The this == null check uses Unity's destroyed-object comparison, so a callback arriving
	/// after the player is destroyed does nothing. A rejected path falls back to walking as far as
	/// possible toward the clicked spot.
	/// </summary>
	void OnLocalPlayerPathfindCalcComplete(Path _p, Vector3 rotation, bool forceRotation, Ray ray)
	{
		if (this == null)
		{
			return;
		}

		ABPath p = ValidatePath(_p);
		if (p != null)
		{
			forceRotationUpdate = forceRotation;
			targetRotation = rotation;
			// Props without a custom interaction point get their path end trimmed, and forced
			// facing, by TryFindInteractionPoint.
			if (targetProp && !targetProp.customInteractionPoint && TryFindInteractionPoint(p))
				forceRotationUpdate = true;

			AssignNewPath(p);
		}
		else
		{
            targetProp = null;

            RaycastHit hitInfo;
            // The fallback drops the prop and takes the clicked point from MathUtil.RayCastPlane
            // with the player position.
            MathUtil.RayCastPlane(ray, position, out hitInfo);

			Vector3 target;
			Vector3 direction;
			FindFurthestWalkablePoint(position, hitInfo.point, out target, out direction);
			Vector3 targetRotation = Quaternion.LookRotation(direction).eulerAngles;

			// If the shortened path is also rejected, the player stays where it is.
			PathFind(target, targetRotation, true, _p2 =>
			{
				if (this == null)
				{
					return;
				}
				p = ValidatePath (_p2);
				if(p != null)
				{
					AssignNewPath(p);
				}
				else
				{
					Debug.Log("Not going anywhere, too far");        
                }
			});
        } 
    }

	/// <summary>
	/// Near an NPC, the end is pulled back 1 unit only when it lies within 0.9 of the NPC
	/// horizontally. For any other prop, it is always pulled back 0.3. The player then faces the
	/// prop, and the result tells the caller to force that rotation.
	/// </summary>
	bool TryFindInteractionPoint(ABPath p)
	{
		SetPathingModifiers(p);
		bool shouldRedirect = false;
		float distToRemoveFromTarget = 1f;
		if (p.vectorPath.Count > 0)
		{
			if (targetProp.Npc && IsPathNodeTooClose(p.endPoint, targetProp.transform.position, 0.9f))
			{
				shouldRedirect = true;
			}
			else if (!targetProp.Npc)
			{
				shouldRedirect = true;
				distToRemoveFromTarget = 0.3f;
			}
		}

		if (shouldRedirect)
		{
			// The pull-back follows the horizontal direction of the path's final segment. With a
			// single node, the segment runs from the player to that node.
			Vector3 secondToLastPathNode = Vector3.zero;
			Vector3 thirdToLastPathNode = Vector3.zero;
			if (p.vectorPath.Count > 1)
			{
				var pathPoints = p.vectorPath.Skip(p.vectorPath.Count - 2).ToArray();
				secondToLastPathNode = pathPoints[1];
				thirdToLastPathNode = pathPoints[0];
			}
			else
			{
				secondToLastPathNode = p.vectorPath.Last();
				thirdToLastPathNode = transform.position;
			}

			Vector3 vectorRedirectToTarget = (secondToLastPathNode - thirdToLastPathNode);
			vectorRedirectToTarget.y = 0;
			vectorRedirectToTarget.Normalize();

			// Nodes (0,0,0), (2,0,0), (4,0,0) on a non-NPC prop give direction (1,0,0), so the end
			// moves to (3.7,0,0).
			p.vectorPath[p.vectorPath.Count - 1] -= vectorRedirectToTarget * distToRemoveFromTarget;
			p.endPoint = p.vectorPath.Last();

			targetRotation = Quaternion.LookRotation(((targetProp.transform.position - p.endPoint).normalized)).eulerAngles;
			return true;
        }

		return false;
    }

    /// <summary>
    /// Distance measured on the x and z plane only, ignoring height.
    /// </summary>
    bool IsPathNodeTooClose(Vector3 pathNode, Vector3 target, float delta )
    {
        return Vector2.Distance(new Vector2(target.x, target.z), new Vector2(pathNode.x, pathNode.z)) < delta;
	}

    static ABPath ValidatePath(Path path)
	{
		var p = path as ABPath;

		if (p == null)
		{
			// This should only happen during development
			Debug.LogError("This function only handles ABPaths, do not use special path types");
		}

		if (p.error)
		{
			Debug.LogError("Pathfinder error: " + p.errorLog);
			return null;
		}

		// Any path longer than 30 units in total counts as rejected, which sends the callback into
		// its shortened fallback.
		if (p.GetTotalLength() > 30)
		{
			return null;
		}

		return p;
	}

	/// <summary>
	/// The item is consumed through ItemManager by key, then forgotten.
	/// </summary>
	void UseItemOnSelf()
	{
		if(cachedItem != null)
		{
			Item.ItemManager.Instance.TryUseFunctionalItem(cachedItem.ItemKey);
			cachedItem = null;
		}
	}

	/// <summary>
	/// The walk particle is raised 0.1 above the ground point.
	/// </summary>
	void SpawnParticle(Vector3 point)
	{
		GameObject particle = GameObject.Instantiate(WalkParticle);
		particle.transform.position = point + Vector3.up * 0.1f;
	}

	/// <summary>
	/// Runs only when a prop was targeted and the player is unlocked. The work sits inside a
	/// PlayerInteraction transaction whose End in finally runs even after an exception or an early
	/// return.
	/// </summary>
	protected override void OnCompletedPath()
	{
		base.OnCompletedPath();

		if (targetProp == null || IsLocked)
		{
			if(IsLocked)
			{
				Debug.LogError("Won't perform action on path complete because player has been locked");
			}

			return;
		}

		RequestManager.Instance.UserTransactionStack.Start(GameCore.Instance.SmartFox, "PlayerInteraction");

		try
		{	
			// we're now close enough to our target, we can interact with it	
			if (targetProp.IsInteractive)
			{
				bool wasInteracted = false;
				bool hasUseItemAction = false;
				bool showMessage = false;
				bool hadDefaultResponse = false;

				// Each trigger of the prop's current state is tested against every trigger type in
				// turn, and interaction results build up across the loop.
				foreach (Trigger trigger in targetProp.stateMachine.CurrentState.Triggers)
				{
                    // Plain interact triggers fire only when no item is being used.
                    if (trigger is TriggerInteract)
                    {
                        if (cachedItem == null)
                            trigger.TriggerActions(targetProp); 
                    }

                    // Multi-interact counters update on every arrival, with or without an item.
                    if (trigger is TriggerMultiInteract)
                    {
                        TriggerMultiInteract tmi = trigger as TriggerMultiInteract;
                        tmi.UpdateNumOfInteracts();
                    }

					// only triggers if they have item
					if (trigger is TriggerUseItem)
					{
						// The item matches if its key equals the trigger's key, or the trigger's
						// tag equals its subCategory or one of its tags. An empty key or tag is
						// not checked, and the item's Count must then reach AmountNeeded.
						hasUseItemAction = true;

						if (cachedItem != null)
						{
							TriggerUseItem tui = trigger as TriggerUseItem;
							showMessage = (showMessage || tui.ShowWrongItemDialogue);				

                            bool successfulItemUse = false;

                            // only allow item use if using specific item type
                            if (!string.IsNullOrEmpty(tui.ItemKey))
                            {
                                if (tui.ItemKey == cachedItem.defn.key)
                                    successfulItemUse = true;

                                Debug.Log("Trying to use Item with key [" + cachedItem.ItemKey + "] on a prop that requires key [" + tui.ItemKey + "]");
                            }

                            // only allow item use if using specific item tag
                            if (!string.IsNullOrEmpty(tui.ItemTag))
                            {
                                if (tui.ItemTag == cachedItem.defn.subCategory)
                                    successfulItemUse = true;

                                if (cachedItem.HasTag(tui.ItemTag))
                                    successfulItemUse = true;

                                Debug.Log("Trying to use Item with key [" + cachedItem.defn.key + "] of type [" + cachedItem.defn.subCategory + "] with tags [" + cachedItem.defn.tags + "] on a prop that requires tag [" + tui.ItemTag + "]");
							}
							
                            if (successfulItemUse)
                            {								
								if (cachedItem.Count >= tui.AmountNeeded)
								{
									InteractionContext interactionContext = new InteractionContext();
									interactionContext.prop = targetProp;
									interactionContext.item = cachedItem;				
									trigger.TriggerActions(interactionContext);
									
									// make sure the conditions for usage are met as well
									if (!wasInteracted)
									{
										// The first trigger that fires sets wasInteracted only if
										// all its Condition components are met; later triggers do
										// not recheck.
										wasInteracted = true;
										Condition[] conditions = trigger.GetComponents<Condition>();
										foreach(Condition c in conditions)
										{
											if (!c.ConditionMet)
											{
												wasInteracted = false;
												break;
											}
										}
									}
								}
								else
								{
									Debug.Log("You need " + tui.AmountNeeded + " " + cachedItem.defn.name + " to perform this action.");
								}
                            }
						}
                    }

                    if (trigger is TriggerUseQuestItem)
                    {
                        hasUseItemAction = true;
                        showMessage = showMessage || (trigger as TriggerUseQuestItem).ShowWrongItemDialogue;

                        if (cachedItem != null)
                        {
                            Debug.Log("Trying to use Item [" + cachedItem.ItemKey + "] on a prop that takes quest items");

                            // Quest item use is offered to QuestManager as a UseItemOnProp event
                            // carrying the prop path, item key, propKey and item count. Only an
                            // accepted event fires the trigger and counts as an interaction.
                            var evt = new QuestEvent("UseItemOnProp", cachedItem.defn.key);
                            evt.Path = targetProp.Path;
                            evt.Key = cachedItem.defn.key;
							evt.parameters.Add ("propKey", targetProp.propKey);
                            evt.parameters.Add("amount", cachedItem.Count);
                            if (QuestManager.Instance.ProcessEvent(evt))
                            {                               
                                InteractionContext interactionContext = new InteractionContext();
                                interactionContext.prop = targetProp;
                                interactionContext.item = cachedItem;
                                trigger.TriggerActions(interactionContext);

                                wasInteracted = true;
                            }
                        }
                    }

					// The default response is skipped if any active use-item trigger matches the
					// item's key or subCategory, or a quest-item trigger exists after an
					// interaction already happened. That return leaves the whole method, skipping
					// tracking and the clearing of cachedItem and targetProp.
					if(trigger is TriggerDefaultItemResponse && cachedItem != null)
					{
						hasUseItemAction = true;
						showMessage = true;

						InteractionContext interactionContext = new InteractionContext();
						interactionContext.prop = targetProp;
						interactionContext.item = cachedItem;
						
						// make sure this doesn't fire if we have a quest item
						foreach(Trigger interactionTrigger in targetProp.stateMachine.CurrentState.Triggers)
						{
							if(interactionTrigger.gameObject.activeInHierarchy)
							{
								if(interactionTrigger is TriggerUseItem)
								{
									var useItemTrigger = interactionTrigger as TriggerUseItem;
									if (!string.IsNullOrEmpty(useItemTrigger.ItemKey) && cachedItem.defn.key == useItemTrigger.ItemKey)
									{
										return;
									}
									else if (!string.IsNullOrEmpty(useItemTrigger.ItemTag) && cachedItem.defn.subCategory == useItemTrigger.ItemTag)
									{
										return;
									}

								}
								if(interactionTrigger is TriggerUseQuestItem)
								{
									if(wasInteracted)
									{
										return;
									}
								}
							}
						}

						trigger.TriggerActions(interactionContext);	

						// Npc has completed their dialogue
    					// Set a flag so we know to not pull up the chat dialogue
						hadDefaultResponse = true;

					}
				}

                // no item, use default chatter
                if (cachedItem == null && !targetProp.propKey.StartsWith("NPC") && PropDialog == null)
				{
                    // With no item, on a prop whose key does not start with NPC and no player
                    // chatter open, the prop's default dialogue is opened as background player
                    // chatter.
                    BeldaRel.ExecutionGraph beldarel = InteractionSystem.Manager.PropManager.Instance.GetDialogue(targetProp.prefabName, "");
					if (beldarel != null)
					{
                        DialogOptions op = new DialogOptions();
                        op.isPlayerChat = true;
						
						PropDialog = UIGamePanelManager.Instance.BeginBanter(beldarel, SpeechPoint ?? transform, avatar, UIDialog.DialogType.Background, "", op);
					}
                }

				// A failed item use on an NPC without a default response opens the NPC's item
				// dialogue, but only if a trigger asked to show it and the NPC has an Ai. On any
				// other prop it plays the wrong-item sound, a head shake and the player's item
				// line.
				if(hasUseItemAction && cachedItem != null && !wasInteracted)
				{
					if(targetProp.propKey.StartsWith("NPC") && !hadDefaultResponse )
					{
						// if we're not using a specific item lets see if the npc has one
						if(showMessage)
						{
							BeldaRel.ExecutionGraph itemDialog = QuestManager.Instance.GetNpcItemDialogue(targetProp.propKey, cachedItem.ItemKey);
							
							if(itemDialog != null && targetProp.Ai != null)
							{
								UIGamePanelManager.Instance.BeginBanter(itemDialog, targetProp.Ai.SpeechPoint ?? targetProp.Ai.transform, targetProp.Ai.avatar, UIDialog.DialogType.Foreground, targetProp.propKey, new DialogOptions());
							}
						}
					}
					else
					{ 
						AudioService.Instance.UI.PlayUIAudio("WrongItem");
						avatar.PlayAnimation("HeadShake");

						if (PropDialog == null)
						{
							// play a liney!
							BeldaRel.ExecutionGraph beldarel = InteractionSystem.Manager.PropManager.Instance.GetDialogue(targetProp.prefabName, cachedItem.ItemKey);
							
                            if (beldarel != null)
							{
								DialogOptions op = new DialogOptions();
                                op.isPlayerChat = true;							
								
								PropDialog = UIGamePanelManager.Instance.BeginBanter(beldarel, SpeechPoint ?? transform, avatar, UIDialog.DialogType.Background, "", op);
							}
						}
					}
				}
				
				// send the tracking
				var propId = targetProp ? targetProp.roomKey + "." + targetProp.propKey : "Null";
				// Plain prop use is tracked as PropUse with room and prop key. Item use is tracked
				// as ItemUse or ItemUseFail, depending on wasInteracted.
				if(cachedItem == null && !propId.StartsWith("NPC", StringComparison.InvariantCulture))
				{
					const string key = "PropUse";
					Plist param = new Plist{ {"key", propId}};
					Log.TrackEvent(key, param);
					Log.TrackGA(key + ":" + propId);
				
					Singleton<TrackingManager>.Instance.OnActivity(ActivityType.PropUse);
				}
				else if(cachedItem != null)
				{
					var eventName = wasInteracted ? "ItemUse" : "ItemUseFail";
					var activity = wasInteracted ? ActivityType.ItemUse : ActivityType.ItemUseFail;
					var itemKey = cachedItem.ItemKey;

					var param = new Plist { {"itemkey", itemKey},   {"propKey", propId}};
					Log.TrackEvent(eventName, param);
					Log.TrackGA(eventName + ":" + itemKey + ":" + propId);
					
					Singleton<TrackingManager>.Instance.OnActivity(activity);
				}
			}

			// Cleared so the next arrival does not repeat this interaction.
			cachedItem = null;
			targetProp = null;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
		finally
		{
			RequestManager.Instance.UserTransactionStack.End("PlayerInteraction");
		}
    }

	/// <summary>
	/// The movement target goes to the server as three double user variables, x, y and z, in one
	/// request.
	/// </summary>
	void SendPathFind()
	{
		List<Sfs2X.Entities.Variables.UserVariable> list = new List<UserVariable>();
		list.Add(new SFSUserVariable("x", (double)targetPosition.x));
		list.Add(new SFSUserVariable("y", (double)targetPosition.y));
		list.Add(new SFSUserVariable("z", (double)targetPosition.z));
		
		GameCore.Instance.SendUserVariablesUpdate(new SetUserVariablesRequest(list));
    }

    /// <summary>
    /// Stopping also sends the current target so others see where the player halted.
    /// </summary>
    public override void StopAvatar()
	{
		base.StopAvatar();
		SendPathFind();
	}

     public override void ChangeAvatar(string newAvatar)
    {
        Debug.Log("Calling to change " + newAvatar + " VS " + avatar.avatarConfig);

        Debug.Log("Cheating Change Avatar: " + newAvatar);

        // The avatar is saved through GameCore before the base class applies the new one.
        GameCore.Instance.SaveAvatar();

        base.ChangeAvatar(newAvatar);
  
    }

    /// <summary>
    /// Finds the furthest walkable point based on raycast distance calculation
    /// </summary>
	static void FindFurthestWalkablePoint(Vector3 from, Vector3 to, out Vector3 point, out Vector3 direction)
    {
		// The start height and the direction stay fixed while the loop bisects the segment from
		// start to target.
		float safeHeight = from.y;
		direction = (to - from).normalized;

        // Up to five halvings, stopping once the gap is 0.3 or less. From (0,0,0) toward (8,0,0)
        // on all-walkable ground, the start moves to 4, 6, 7, 7.5 and then 7.75.
        for (int i = 0; i < 5; ++i)
        {
            float d = Vector3.Distance(from, to);
            if (d <= 0.3f)
            {
                break;
            }

            d = d / 2;
            Vector3 dir = d * direction;                
            Vector3 tmp = from + dir;

            Vector3 start = tmp;
            start.y += 1;

            Ray ray = new Ray(start, Vector3.down);
			RaycastHit hit;
			bool hasNavmesh = ExplorableRoomLogic.instance.RayCastNavmesh(ray, 100.0f, tmp, out hit, false);
			// A midpoint is accepted only if the navmesh probe from 1 unit above it hits, and the
			// hit lies within 2.5 of the start height.
			bool closeHeight = Mathf.Abs (safeHeight - hit.point.y) <= 2.5f;
            if (hasNavmesh && closeHeight)
            {
                from = tmp;
            }
            else
            {
                // A rejected midpoint becomes the new far end, so the next halving searches the
                // nearer half.
                to -= dir;
            }
        }

		// The last accepted point is returned; if no midpoint passed, it is the start position.
		point = from;
	}

}
