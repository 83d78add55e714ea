/*
 * Moves the room camera each frame in one of two modes: following playerTarget from a fixed angle
 * and distance, or easing toward a cutscene target transform. Each BlendToTarget overload records
 * the camera's current position, rotation, FOV and time, then changes the goal. LateUpdate eases
 * from that record to the goal over currentBlendTime. The CutsceneCameraSettings overload can
 * instead cross-fade to a separate camera, and the next BlendToTarget call fades back from it.
 * Nothing moves until InitialiseCoroutine has finished and playerTarget is set.
 */
using InteractionSystem.Actions;
using System;
using System.Collections;
using UnityEngine;

public class ExplorableRoomCamera : MonoBehaviour
{
	[Range(0f, 1f)]
	public float zoomLevel;
	[Range(0f, 1f)]
	private float zoomTarget;
	public Camera cam;
	private Camera crossFadeCam;
	public LocalPlayer playerTarget;
	public Vector3 defaultEuler;
	public float defaultFOV;
	public float DistanceOffset;
	public Vector3 EulerOffset;
	public float FOVOffset;
	public Vector3 ExtraRotOffset;
	public Vector3 ExtraPosOffset;
	public CutsceneCameraSettings DefaultCameraSettings;
	private Transform cutsceneTarget;
	private Transform lookTarget;
	private Vector3 cutsceneOffset;
    private Transform cachedTransform;
    private float cutsceneFOV = 60f;
	private Vector3 lookOffset = new Vector3(0f, 1f, 0f);

	/// <summary>
	/// Every BlendToTarget call and InitialiseCoroutine take this record, and LateUpdate eases from
	/// it; lastChangeTime marks the start of the blend.
	/// </summary>
	private Vector3 lastChangePos = Vector3.zero;

	private Quaternion lastChangeRot = Quaternion.identity;

	private float lastChangeFOV;

	private float lastChangeTime = -100f;

	private float currentBlendTime = 1f;

	private iTween.EaseType currentEase = iTween.EaseType.linear;

	/// <summary>
	/// Remembers the cutscene target and look target from before the latest switch, so a later call
	/// without a new target can return to them.
	/// </summary>
	private Transform lastChangeTarget;

	private Transform lastChangeLookTarget;

	private bool initialised;

	private Camera camera;

	private float shake;

	private float shakeAmount;

	private float decreaseFactor;

	/// <summary>
	/// These offsets scale with zoomTarget: at 1 they are +20 FOV, 8 units closer and -10 on the X
	/// angle, and at 0 they are all zero.
	/// </summary>
	public float offsetFOV
	{
		get
		{
			return 20f * this.zoomTarget;
		}
	}

	public float offsetDistance
	{
		get
		{
			return -8f * this.zoomTarget;
		}
	}

	public Vector3 offsetRot
	{
		get
		{
			return new Vector3(-10f, 0f, 0f) * this.zoomTarget;
		}
	}

	public Quaternion defaultAngle
	{
		get
		{
			return Quaternion.Euler(this.defaultEuler);
		}
	}

	/// <summary>
	/// Called by name through Invoke, so renaming this method breaks the fade-back cleanup.
	/// </summary>
	private void DisableAndNullCam()
	{
		this.crossFadeCam.gameObject.SetActive(false);
		this.crossFadeCam = null;
	}

    /// <summary>
    /// LateUpdate's follow branch rewrites DistanceOffset and FOVOffset from zoomTarget every
    /// frame, so of these three values only EulerOffset lasts there.
    /// </summary>
    public void BlendToTarget(float distOff, Vector3 rotOff, float fovOff, float time = -1f, iTween.EaseType easingFunc = iTween.EaseType.easeInOutSine)
    {
        this.lastChangeTime = Time.time;
        this.lastChangePos = this.cachedTransform.position;
        this.lastChangeRot = this.cachedTransform.rotation;
        this.lastChangeFOV = this.cam.fieldOfView;
        // A negative time selects DefaultCameraSettings.TimeToSwitch. Passing easeInOutSine, even
        // explicitly, selects DefaultCameraSettings.EasingFunc, because that is also the default
        // value.
        this.currentBlendTime = ((time < 0f) ? this.DefaultCameraSettings.TimeToSwitch : time);
        this.currentEase = ((easingFunc == iTween.EaseType.easeInOutSine) ? this.DefaultCameraSettings.EasingFunc : easingFunc);

        this.DistanceOffset = distOff;
        this.EulerOffset = rotOff;
        this.FOVOffset = fovOff;
    }

    public void BlendToTarget(Transform target = null, float time = -1f, iTween.EaseType easingFunc = iTween.EaseType.easeInOutSine)
	{
		this.lastChangeTime = Time.time;
		this.lastChangePos = this.cachedTransform.position;
		this.lastChangeRot = this.cachedTransform.rotation;
		this.lastChangeFOV = this.cam.fieldOfView;
		// While a cross-fade camera is showing, this only fades back to cam over the previous
		// blend time and ignores its arguments.
		if (this.crossFadeCam)
		{
			base.gameObject.SetActive(true);
			base.StartCoroutine(ScreenWipe.use.CrossFadePro(this.crossFadeCam, this.cam, this.currentBlendTime));
			Invoke("DisableAndNullCam", this.currentBlendTime);
		}
		else
		{
			this.currentBlendTime = ((time < 0f) ? this.DefaultCameraSettings.TimeToSwitch : time);
			this.currentEase = ((easingFunc == iTween.EaseType.easeInOutSine) ? this.DefaultCameraSettings.EasingFunc : easingFunc);
			// Example: with target A active, passing B stores A and shows B, and a later null call
			// restores A and empties the store. If no target is active and nothing is stored, a
			// null call leaves the cutscene empty, so LateUpdate follows the player again.
			if (target && this.cutsceneTarget)
			{
				this.lastChangeTarget = this.cutsceneTarget;
				this.lastChangeLookTarget = this.lookTarget;
				this.cutsceneTarget = target;
			}
			else if (this.lastChangeTarget)
			{
				this.cutsceneTarget = this.lastChangeTarget;
				this.lookTarget = this.lastChangeLookTarget;
				this.lastChangeTarget = null;
				this.lastChangeLookTarget = null;
			}
			else
			{
				this.cutsceneTarget = target;
			}
			// A restored target gets a fixed 60 FOV and zero offsets; a newly given target uses
			// DefaultCameraSettings.
			if (this.cutsceneTarget && !target)
			{
				this.cutsceneFOV = 60f;
				this.cutsceneOffset = Vector3.zero;
				this.lookOffset = Vector3.zero;
			}
			else
			{
				this.cutsceneFOV = this.DefaultCameraSettings.FOVTarget;
				this.cutsceneOffset = this.DefaultCameraSettings.PosOffset;
				this.lookOffset = this.DefaultCameraSettings.RotOffset;
			}
		}
	}

	public void BlendToTarget(CutsceneCameraSettings camSettings, bool lookAtPlayer = false)
	{
		this.currentBlendTime = camSettings.TimeToSwitch;
		this.lastChangeTime = Time.time;
		this.lastChangePos = this.cachedTransform.position;
		this.lastChangeRot = this.cachedTransform.rotation;
		this.lastChangeFOV = this.cam.fieldOfView;
		if (this.crossFadeCam)
		{
			base.gameObject.SetActive(true);
			base.StartCoroutine(ScreenWipe.use.CrossFadePro(this.crossFadeCam, this.cam, this.currentBlendTime));
			Invoke("DisableAndNullCam", this.currentBlendTime);
		}
		else
		{
			// The cross-fade needs a Camera on the PositionTarget object. If one is found,
			// ScreenWipe performs the cut and the targets stay unchanged; otherwise the method
			// goes on to a normal blend toward that transform.
			if (camSettings.UseCrossFade)
			{
				GameObject crossFadeObject = camSettings.PositionTarget.gameObject;
				crossFadeObject.SetActive(true);
				Camera crossFadeCamera = crossFadeObject.GetComponent<Camera>();
				if (crossFadeCamera)
				{
					base.StartCoroutine(ScreenWipe.use.CrossFadePro(this.cam, crossFadeCamera, camSettings.TimeToSwitch));
					this.crossFadeCam = crossFadeCamera;
					return;
				}
			}
			Transform positionTarget = camSettings.PositionTarget;
			Transform lookAtTarget = (!lookAtPlayer) ? camSettings.LookAtTarget : this.playerTarget.transform;
			if (positionTarget && this.cutsceneTarget)
			{
				this.lastChangeTarget = this.cutsceneTarget;
				this.lastChangeLookTarget = this.lookTarget;
				this.cutsceneTarget = positionTarget;
				this.lookTarget = lookAtTarget;
			}
			else if (this.lastChangeTarget)
			{
				this.cutsceneTarget = this.lastChangeTarget;
				this.lookTarget = this.lastChangeLookTarget;
				this.lastChangeTarget = null;
				this.lastChangeLookTarget = null;
			}
			else
			{
				this.cutsceneTarget = positionTarget;
				this.lookTarget = ((!lookAtTarget) ? null : lookAtTarget);
			}
			this.cutsceneOffset = camSettings.PosOffset;
			this.lookOffset = camSettings.RotOffset;
			this.cutsceneFOV = camSettings.FOVTarget;
			this.currentEase = camSettings.EasingFunc;
		}
	}

	private void Awake()
	{
        this.cachedTransform = transform;
    }

	public void ShakeCamera(float shake, float shakeAmount, float decreaseFactor)
	{
		this.shake = shake;
		this.shakeAmount = shakeAmount;
		this.decreaseFactor = decreaseFactor;
	}

	public void ShakeCamera(CameraShakeDetails cameraShakeDetails)
	{
		shake = cameraShakeDetails.shake;
		shakeAmount = cameraShakeDetails.shakeAmount;
		decreaseFactor = cameraShakeDetails.decreaseFactor;
	}

	/// <summary>
	/// Returns a random offset of up to shakeAmount while the timer is positive and counts it down.
	/// For example, shake 1 with decreaseFactor 2 lasts about half a second. Only the follow branch
	/// calls this, so cutscenes never shake.
	/// </summary>
	private Vector3 CameraShake()
	{
		if (shake > 0f)
		{
			Vector3 result = UnityEngine.Random.insideUnitSphere * shakeAmount;
			shake -= Time.deltaTime * decreaseFactor;
			return result;
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Records the starting FOV and angles as the follow defaults and the blend start, and parks
	/// the camera overhead for one frame. A second run does nothing.
	/// </summary>
	public IEnumerator InitialiseCoroutine()
    {
		if (initialised)
        {
			yield break;
        }
		defaultFOV = cam.fieldOfView;
		defaultEuler = cachedTransform.eulerAngles;
		lastChangePos = cachedTransform.position;
		lastChangeRot = defaultAngle;

		cachedTransform.position = new Vector3(0, 1000, 0);
		cachedTransform.eulerAngles = new Vector3(90, 0, 0);
		yield return null;

		cachedTransform.eulerAngles = defaultEuler;
		initialised = true;
    }

	private void LateUpdate()
	{
		if (!this.playerTarget || !this.initialised)
		{
			return;
		}

		if (this.cutsceneTarget)
		{
			// blend is the elapsed fraction: 0.5 s into a 2 s blend gives 0.25. It keeps growing
			// past 1, which Quaternion.Lerp clamps. A blend time of 0 snaps straight to the goal.
			float blend = 1f;
			if (this.currentBlendTime > 0f)
			{
				blend = (Time.time - this.lastChangeTime) / this.currentBlendTime;
			}
			this.cachedTransform.position = iTween.GetEasingFunction(this.lastChangePos, this.cutsceneTarget.TransformPoint(this.cutsceneOffset), blend, this.currentEase);
			this.cam.fieldOfView = iTween.GetEasingFunction(this.lastChangeFOV, this.cutsceneFOV, blend, this.currentEase);
			if (this.lookTarget)
			{
				Vector3 lookDir = this.lookTarget.position - base.transform.position;
				this.cachedTransform.rotation = Quaternion.Lerp(this.lastChangeRot, Quaternion.LookRotation(lookDir) * Quaternion.Euler(this.lookOffset), blend);
			}
			else
			{
				this.cachedTransform.rotation = Quaternion.Lerp(this.lastChangeRot, this.cutsceneTarget.rotation, blend);
			}
			return;
		}

		this.zoomTarget = 0f;
		this.FOVOffset = this.offsetFOV;
		this.DistanceOffset = this.offsetDistance;
		this.ExtraRotOffset = this.offsetRot;
		float followBlend = 1f;
		if (this.currentBlendTime > 0f)
		{
			followBlend = (Time.time - this.lastChangeTime) / this.currentBlendTime;
		}

		// The camera sits back from the player along the view direction: with zero offsets and
		// defaultDistance 12, it is 12 units behind along defaultEuler's forward, plus any shake.
		Vector3 target = playerTarget.position + CameraShake() - Quaternion.Euler(defaultEuler + EulerOffset) * Vector3.forward * (defaultDistance + DistanceOffset);

		// ExtraPosOffset is added after the distance, so ExplorableRoomCameraShifter's drift moves
		// the camera without turning it.
		cachedTransform.position = iTween.GetEasingFunction(lastChangePos, target + ExtraPosOffset, followBlend, currentEase);
		cam.fieldOfView = iTween.GetEasingFunction(lastChangeFOV, defaultFOV + FOVOffset, followBlend, currentEase);
		cachedTransform.rotation = Quaternion.Lerp(lastChangeRot, Quaternion.Euler(defaultEuler + EulerOffset + ExtraRotOffset), followBlend);
	}
    public bool usingZoom = true;
    public float zoomSpeed = 0.2f;
    public float defaultDistance = 12f;
}
