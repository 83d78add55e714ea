/*
 * Drives one labeled piece: its true/false value, its hinge to a machine segment, mouse locking,
 * the out-of-bounds check, and impact feedback. SetSpringJoint attaches the piece and remembers
 * the segment as remoteBindingPoint. LockToMouse(true), DisattachSpringJoint and a failed
 * AssessIfInCorrectMachine clear that link on both sides through the segment's LinkObject(null).
 * MachineState records whether a machine's value matches the piece's own, and
 * AssessIfInCorrectMachine acts on that result. Awake caches the components the other members use.
 */
using System;
using UnityEngine;

public class FictionEnginePiece : MonoBehaviour
{
	/// <summary>
	/// Result of the last MachineState call; false until one happens.
	/// </summary>
	private bool isCorrectlyLinked;

	private bool isTrue;

	private UILabel label;

	/// <summary>
	/// Transform of the machine segment the piece is hinged to, or null when the piece is free.
	/// </summary>
	private Transform remoteBindingPoint;

	private Rigidbody2D rigidbody;

	private BoxCollider2D collider;

	private LockToMousePosition MouseLock;

	private HingeJoint2D joint;

	private const int fictionEnginePieceLayer = 27;

	private const int groundLayer = 28;

	private CameraShakeTwoDimensions cameraShake;

	private UISprite sprite;

	private EstablishViewingFrustrum frustrum;

	private bool maintainRope;

	/// <summary>
	/// Distance in local units beyond the construction points at which the piece is handed to the
	/// constructor.
	/// </summary>
	private const float margin = 600f;

	private void Awake()
	{
		// Searched in parents here; ProvideCameraShakeClass can supply it later when none is
		// found.
		this.cameraShake = base.GetComponentInParent<CameraShakeTwoDimensions>();
		if (this.cameraShake == null)
		{
			Debug.LogWarning("Camera shake not assigned");
		}
		this.label = base.GetComponentInChildren<UILabel>();
		this.rigidbody = base.GetComponent<Rigidbody2D>();
		this.collider = base.GetComponent<BoxCollider2D>();
		this.MouseLock = base.GetComponent<LockToMousePosition>();
		this.joint = base.GetComponent<HingeJoint2D>();
		this.sprite = base.GetComponentInChildren<UISprite>();
	}

	/// <summary>
	/// s becomes the label and b the value MachineState compares against. Physics is turned on and
	/// the mouse lock off, and the label is drawn one depth above the sprite. A null viewFrustrum
	/// turns off the bounds check in Update.
	/// </summary>
	public void SetValue(string s, bool b, int layer = 14, EstablishViewingFrustrum viewFrustrum = null)
	{
		this.label.text = s;
		this.isTrue = b;
		this.rigidbody.isKinematic = false;
		this.MouseLock.enabled = false;
		this.sprite.depth = layer;
		this.label.depth = layer + 1;
		this.frustrum = viewFrustrum;
	}

	public void ProvideCameraShakeClass(CameraShakeTwoDimensions shake)
	{
		this.cameraShake = shake;
	}

	/// <summary>
	/// While locked, the body is kinematic so the mouse-follow script moves it instead of physics.
	/// Locking also detaches the piece from any segment and sets it upright.
	/// </summary>
	public void LockToMouse(bool locked)
	{
		this.MouseLock.enabled = locked;
		this.rigidbody.isKinematic = locked;
		if (locked && this.remoteBindingPoint)
		{
			this.remoteBindingPoint.GetComponent<FictionEngineMachineSegment>().LinkObject(null);
			this.remoteBindingPoint = null;
		}
		if (locked)
		{
			base.gameObject.transform.rotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Compares the machine's value b with the piece's own value.
	/// </summary>
	public void MachineState(bool b)
	{
		if (b == this.isTrue)
		{
			Debug.Log("correct linked");
			this.isCorrectlyLinked = true;
		}
		else
		{
			Debug.Log("incorrect linked");
			this.isCorrectlyLinked = false;
		}
	}

	/// <summary>
	/// Enables the hinge to the segment's body and records the segment's transform.
	/// FictionEngineMouseActions registers the piece on the segment with LinkObject just before
	/// calling this.
	/// </summary>
	public void SetSpringJoint(Rigidbody2D r)
	{
		Debug.Log("calling set spring joint");
		this.joint.enabled = true;
		this.joint.connectedBody = r;
		this.EstablishBindingPointForRope(r.transform);
	}

	private void EstablishBindingPointForRope(Transform t)
	{
		this.remoteBindingPoint = t;
		this.maintainRope = true;
	}

	/// <summary>
	/// Each frame that a frustum is set, the piece goes to the parent FictionEngineConstructor's
	/// FireObject once it is more than margin outside the area. That means right of
	/// ConstructionPointRight, left of that point mirrored about x = 0, below the bottom point, or
	/// above the roof. Example: with ConstructionPointRight at x = 400, it triggers at x &gt; 1000
	/// or x &lt; -1000.
	/// </summary>
	private void Update()
	{
		if (this.frustrum)
		{
			if (base.transform.localPosition.x > this.frustrum.ConstructionPointRight.transform.localPosition.x + margin)
			{
				base.GetComponentInParent<FictionEngineConstructor>().FireObject(base.gameObject);
			}
			if (base.transform.localPosition.x < -(this.frustrum.ConstructionPointRight.transform.localPosition.x + margin))
			{
				base.GetComponentInParent<FictionEngineConstructor>().FireObject(base.gameObject);
			}
			if (base.transform.localPosition.y < this.frustrum.ConstructionPointBottom.transform.localPosition.y - margin)
			{
				base.GetComponentInParent<FictionEngineConstructor>().FireObject(base.gameObject);
			}
			if (base.transform.localPosition.y > this.frustrum.ConstructionPointRoof.transform.localPosition.y + margin)
			{
				base.GetComponentInParent<FictionEngineConstructor>().FireObject(base.gameObject);
			}
		}
	}

	/// <summary>
	/// A correctly linked piece lights its segment as correctly assigned, which relies on
	/// remoteBindingPoint being set. Any other piece is unhooked from its segment and falls.
	/// </summary>
	public bool AssessIfInCorrectMachine()
	{
		if (this.isCorrectlyLinked)
		{
			this.remoteBindingPoint.GetComponent<FictionEngineMachineSegment>().SetColorOfLight(AssignmentState.CorrectlyAssigned);
			return true;
		}
		if (this.remoteBindingPoint)
		{
			this.remoteBindingPoint.GetComponent<FictionEngineMachineSegment>().LinkObject(null);
		}
		this.DisattachSpringJoint();
		return false;
	}

	/// <summary>
	/// True only when the piece is hinged to a segment whose picket reports a correct assignment.
	/// </summary>
	public bool AssessIfInCorrectMachineAndHasBeenSpun()
	{
		return this.remoteBindingPoint && this.remoteBindingPoint.GetComponent<FictionEngineMachineSegment>().PicketIsCorrectlyAssigned();
	}

	/// <summary>
	/// Clears the segment's link before dropping its own reference, then turns off the hinge.
	/// </summary>
	public void DisattachSpringJoint()
	{
		if (this.remoteBindingPoint)
		{
			this.remoteBindingPoint.GetComponent<FictionEngineMachineSegment>().LinkObject(null);
			this.remoteBindingPoint = null;
		}
		this.joint.enabled = false;
	}

	/// <summary>
	/// On hits with another piece, an other-body speed above 0.7 spawns sparks, plays a spark sound
	/// and shakes the camera by that speed. Above 0.01 it also plays a half-volume bump. On floor
	/// hits, an own speed above 1.8 spawns debris with a one-in-three chance, since Random.Range(0,
	/// 3) returns 0, 1 or 2. Every floor hit shakes the camera by the piece's own speed.
	/// </summary>
	private void OnCollisionEnter2D(Collision2D coll)
	{
		if (coll == null)
		{
			return;
		}
		if (coll.gameObject.layer == fictionEnginePieceLayer && coll.rigidbody != null)
		{
			if (coll.rigidbody.velocity.magnitude > 0.7f)
			{
				// The first contact point marks where the effect appears.
				FictionEnginePhysicsController.instance.SpawnCollisionObject(coll.contacts[0].point, CollisionType.PicketCollision);
				AudioService.Instance.SFX.PlaySound("SND_UI_RA_FictionEngine-PicketBumpSparks", base.transform, 1f, 0f, true);
				if (coll.rigidbody && this.cameraShake)
				{
					this.cameraShake.Shake(coll.rigidbody.velocity.magnitude);
				}
			}
			if (coll.rigidbody.velocity.magnitude > 0.01f)
			{
				AudioService.Instance.SFX.PlaySound("SND_UI_RA_FictionEngine-PicketBumpPicket", base.transform, 0.5f, 0f, true);
			}
		}
		else if (coll.gameObject.layer == groundLayer)
		{
			if (base.GetComponent<Rigidbody2D>().velocity.magnitude > 1.8f && UnityEngine.Random.Range(0, 3) == 0)
			{
				FictionEnginePhysicsController.instance.SpawnCollisionObject(coll.contacts[0].point, CollisionType.FloorCollision);
				AudioService.Instance.SFX.PlaySound("SND_UI_RA_FictionEngine-PicketBumpRocks", base.transform, 1f, 0f, true);
			}
			if (base.GetComponent<Rigidbody2D>() && this.cameraShake)
			{
				this.cameraShake.Shake(base.GetComponent<Rigidbody2D>().velocity.magnitude);
			}
		}
	}
}
