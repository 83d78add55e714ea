/*
 * Turns left-button mouse input into picking up pieces, dropping them onto machine segments, and
 * spinning one of two machines by dragging. On press, a ray from the camera is checked in this
 * order: a piece already held, then a piece under the cursor, then a machine. On release, a held
 * piece is dropped, and it is linked if it lands over a free segment. CaptureLengthOfClick decides
 * whether a press was a quick click or a drag, and after a quick click the piece stays on the
 * cursor until the next press. Every frame, MachineBeingDragged drives the chosen machine's Spin
 * from mouse movement.
 */
using UnityEngine;

public class FictionEngineMouseActions : MonoBehaviour
{
	public Spin leftMachineSpin;

	public Spin rightMachineSpin;

	public Camera _camera;

	/// <summary>
	/// The piece attached to the cursor, or null when nothing is held; set by
	/// MouseActionLinkToSegment and cleared only by UnlockCurrentObject.
	/// </summary>
	public GameObject currentlyLinkedObject;

	public LayerMask PicketLayer;

	public LayerMask MachineLayer;

	/// <summary>
	/// True from a press on a machine until the next release; MachineBeingDragged reads it every
	/// frame.
	/// </summary>
	public bool isDraggingMachine;

	/// <summary>
	/// False while the button is held, which freezes the side LeftMachineClicked reports, so a drag
	/// keeps spinning the machine it started on.
	/// </summary>
	private bool clickEventOnMachineFinished = true;

	/// <summary>
	/// Horizontal direction reported by spinningLeft on its previous read, used to detect a
	/// reversal.
	/// </summary>
	private bool previous;

	private float TimeClickRecorded;

	/// <summary>
	/// True when the last press lasted under 0.13 s; the held piece then stays on the cursor after
	/// release.
	/// </summary>
	private bool selectedViaClick;

	/// <summary>
	/// Mouse position from the previous dragged frame, used to measure how far the mouse moved.
	/// </summary>
	private Vector3 lastPosition;

	private Vector3 differenceInPosition;

	private bool leftMachineClicked;

	/// <summary>
	/// Falls back to a Camera on this object or a parent when none is assigned, and caches it.
	/// </summary>
	public Camera camera
	{
		get
		{
			if (this._camera == null)
			{
				this._camera = base.GetComponentInParent<Camera>();
			}
			return this._camera;
		}
	}

	/// <summary>
	/// Reading this changes state: it compares mouse x with lastPosition, zeroes lastPosition when
	/// the direction differs from the last read, and stores the new direction.
	/// </summary>
	private bool spinningLeft
	{
		get
		{
			bool movingLeft = (Input.mousePosition.x < this.lastPosition.x) ? true : false;
			if (this.previous != movingLeft)
			{
				this.lastPosition = Vector3.zero;
			}
			this.previous = movingLeft;
			return this.previous;
		}
	}

	private void Awake()
	{
		// Turns off 2D collisions between layer 27 (the layer FictionEnginePiece checks for other
		// pieces) and layer 8 for the whole physics scene.
		Physics2D.IgnoreLayerCollision(27, 8, true);
	}

	/// <summary>
	/// Sets the layer on every descendant of g, depth first; g itself keeps its own layer.
	/// </summary>
	public void SetLayer(GameObject g, int layer)
	{
		foreach (Transform transform in g.transform)
		{
			transform.gameObject.layer = layer;
			this.SetLayer(transform.gameObject, layer);
		}
	}

	private void Update()
	{
		// On press, a held piece is checked first, and pieces are tested before machines, so a
		// piece in front of a machine wins.
		if (Input.GetMouseButtonDown(0))
		{
			this.CaptureLengthOfClick(true);
			Ray ray = this.camera.ScreenPointToRay(Input.mousePosition);
			if (this.currentlyLinkedObject != null)
			{
				// A press while a piece is held (only possible after a quick click) drops it: it
				// links to a free segment under the cursor, is thrown with the mouse's current
				// speed, and is released.
				this.MouseActionWithLinkedSegment(ray);
				this.ApplyMousesSpeedToCurrentlyLinkedObject();
				this.UnlockCurrentObject();
			}
			else
			{
				RaycastHit2D raycastHit2D = Physics2D.GetRayIntersection(ray, float.PositiveInfinity, this.PicketLayer);
				if (raycastHit2D.collider != null)
				{
					this.MouseActionLinkToSegment(raycastHit2D);
				}
				else if (Physics2D.GetRayIntersection(ray, float.PositiveInfinity, this.MachineLayer).collider != null)
				{
					this.MouseActionWithMachine();
					AudioService.Instance.UI.PlayUIAudio("ButtonDown", 0f);
				}
			}
		}
		if (Input.GetMouseButtonUp(0))
		{
			this.CaptureLengthOfClick(false);
			// After a drag of 0.13 s or more the piece is dropped here; after a quick click it
			// stays attached until the next press.
			if (!this.selectedViaClick)
			{
				Ray ray2 = this.camera.ScreenPointToRay(Input.mousePosition);
				this.MouseActionWithLinkedSegment(ray2);
				if (this.currentlyLinkedObject != null)
				{
					this.UnlockCurrentObject();
				}
			}
			// Every release ends any machine drag and lets the next press choose a machine side
			// again.
			this.clickEventOnMachineFinished = true;
			this.isDraggingMachine = false;
		}
		// Runs every frame, even with no button held, so the spinners are switched off whenever no
		// drag is in progress.
		this.MachineBeingDragged(this.LeftMachineClicked(), this.isDraggingMachine);
	}

	/// <summary>
	/// Links the held piece to the segment under the ray only if that collider has a Rigidbody2D
	/// and no piece is attached yet. The segment records the piece, and the piece hinges to the
	/// segment's body.
	/// </summary>
	private void MouseActionWithLinkedSegment(Ray ray)
	{
		RaycastHit2D raycastHit2D = Physics2D.GetRayIntersection(ray, float.PositiveInfinity, this.MachineLayer);
		if (raycastHit2D.collider != null && this.currentlyLinkedObject != null)
		{
			Rigidbody2D component = raycastHit2D.collider.GetComponent<Rigidbody2D>();
			if (component != null && !component.GetComponent<FictionEngineMachineSegment>().IsMachineIsAlreadyLinkedToObject())
			{
				component.GetComponent<FictionEngineMachineSegment>().LinkObject(this.currentlyLinkedObject.GetComponent<FictionEnginePiece>());
				this.currentlyLinkedObject.GetComponent<FictionEnginePiece>().SetSpringJoint(component);
				AudioService.Instance.UI.PlayUIAudio("ConnectPicket", 0f);
			}
		}
	}

	private void MouseActionLinkToSegment(RaycastHit2D hit)
	{
		// Pieces already hinged to a segment that reports a correct assignment cannot be picked
		// up. Any other piece is locked to the mouse and freed from the segment it hung on.
		if (hit.collider.gameObject.GetComponent<FictionEnginePiece>() != null && !hit.collider.gameObject.GetComponent<FictionEnginePiece>().AssessIfInCorrectMachineAndHasBeenSpun())
		{
			Debug.Log("Linking " + hit.collider.gameObject.name);
			this.currentlyLinkedObject = hit.collider.gameObject;
			this.currentlyLinkedObject.GetComponent<FictionEnginePiece>().LockToMouse(true);
			AudioService.Instance.UI.PlayUIAudio("ButtonDown", 0f);
			this.currentlyLinkedObject.GetComponent<FictionEnginePiece>().DisattachSpringJoint();
		}
	}

	private void MouseActionWithMachine()
	{
		this.isDraggingMachine = true;
	}

	/// <summary>
	/// b is true on press and false on release. A press schedules DragEventOccuring after 0.13 s. A
	/// release cancels that and compares elapsed Time.time against the same 0.13 s. Example: press
	/// at 5.00 and release at 5.10 gives 0.10 &lt; 0.13, so selectedViaClick becomes true.
	/// </summary>
	private void CaptureLengthOfClick(bool b)
	{
		if (b)
		{
			this.selectedViaClick = false;
			this.clickEventOnMachineFinished = false;
			this.TimeClickRecorded = Time.time;
			base.Invoke("DragEventOccuring", 0.13f);
		}
		else
		{
			base.CancelInvoke("DragEventOccuring");
			this.clickEventOnMachineFinished = true;
			if (Time.time - this.TimeClickRecorded < 0.13f)
			{
				this.selectedViaClick = true;
			}
			else
			{
				this.selectedViaClick = false;
			}
		}
	}

	/// <summary>
	/// Runs only when the button is still down 0.13 s after the press, marking the gesture as a
	/// drag.
	/// </summary>
	private void DragEventOccuring()
	{
		this.selectedViaClick = false;
	}

	/// <summary>
	/// Picks a machine by screen half, using integer division. Example: on a 1920-pixel screen, x =
	/// 900 is below 960, so the left machine is chosen. The choice only updates while no press is
	/// in progress, so it stays latched at the press position.
	/// </summary>
	private bool LeftMachineClicked()
	{
		if (this.clickEventOnMachineFinished)
		{
			if (Input.mousePosition.x < Screen.width / 2)
			{
				this.leftMachineClicked = true;
			}
			else
			{
				this.leftMachineClicked = false;
			}
		}
		return this.leftMachineClicked;
	}

	/// <summary>
	/// Requires a held piece; hands the piece back to physics and plays a bump sound.
	/// </summary>
	private void UnlockCurrentObject()
	{
		this.currentlyLinkedObject.GetComponent<FictionEnginePiece>().LockToMouse(false);
		AudioService.Instance.SFX.PlaySound("SND_UI_RA_FictionEngine-PicketBumpPicket", base.transform, 1f, 0f, true);
		this.currentlyLinkedObject = null;
	}

	private void ApplyMousesSpeedToCurrentlyLinkedObject()
	{
		if (this.currentlyLinkedObject != null)
		{
			// The mouse axis deltas are scaled by 3 to set the thrown piece's velocity.
			this.currentlyLinkedObject.GetComponent<Rigidbody2D>().velocity = new Vector2(Input.GetAxis("Mouse X") * 3f, Input.GetAxis("Mouse Y") * 3f);
		}
	}

	/// <summary>
	/// Re-arms a 0.01 s StopSpin on each call, so the spinners go off shortly after the last call.
	/// While dragging, the selected Spin's z speed is the mouse distance moved since the last frame
	/// times 0.1, clamped to 0..1. It is positive when moving left and negative otherwise. Example:
	/// a 4-pixel move gives 0.4, and a 20-pixel move clamps to 1.
	/// </summary>
	private void MachineBeingDragged(bool leftMachineDragged, bool beingDragged)
	{
		base.CancelInvoke("StopSpin");
		base.Invoke("StopSpin", 0.01f);
		// leftMachineDragged false selects the right machine.
		Spin spin = (!leftMachineDragged) ? this.rightMachineSpin : this.leftMachineSpin;
		if (beingDragged)
		{
			Vector3 mousePosition = Input.mousePosition;
			spin.enabled = true;
			this.differenceInPosition = mousePosition - this.lastPosition;
			float num = (mousePosition - this.lastPosition).magnitude;
			num = Mathf.Clamp(num * 0.1f, 0f, 1f);
			spin.rotationsPerSecond.z = ((!this.spinningLeft) ? (-num) : num);
			this.lastPosition = mousePosition;
		}
		else
		{
			this.leftMachineSpin.enabled = false;
			this.rightMachineSpin.enabled = false;
		}
	}

	private void StopSpin()
	{
		this.leftMachineSpin.enabled = false;
		this.rightMachineSpin.enabled = false;
	}

	public void ClosePanel()
	{
		UIGamePanelManager.Instance.Hide<FictionEnginePanel>();
	}
}
