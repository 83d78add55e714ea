/*
 * Runs the lever that spins both machines and checks whether every piece sits in its correct
 * machine. A click, ignored while a spin is in progress, disables mouse input, releases the axis
 * motors and starts SpinTheWheel 0.1 s later. SpinTheWheel sets both spinners to opposite speeds
 * and checks the fiction and fact piece sets in two coroutines, unhooking wrong pieces. When both
 * sets pass, WinState completes the activity; otherwise mouse input returns after 1.2 s. Each axis
 * is made kinematic again once its angle reaches its lock position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FictionEngineSpinButton : MonoBehaviour
{
	public Spin leftSpinner;

	public Spin rightSpinner;

	public FictionEngineConstructor fictionEngineConstructor;

	public FictionEngineMouseActions mouseActions;

	public GameObject FictionEnginePieces;

	public GameObject FactEnginePieces;

	public TweenRotation LeverRotation;

	public List<GameObject> WindParticles;

	public GameObject LeverParticleSystem;

	/// <summary>
	/// Results of the latest check of each piece set; both are cleared at the start of every spin.
	/// </summary>
	private bool AllFictionPiecesInPlace;

	private bool AllFactPiecesInPlace;

	/// <summary>
	/// Blocks further clicks until SwitchOnMouseActions runs.
	/// </summary>
	private bool MachineIsCurrentlySpinning;

	public GameObject RayOne;

	public GameObject RayTwo;

	public HingeJoint2D jointLHS;

	public HingeJoint2D jointRHS;

	public int LeftAxisLockPosition;

	public int RightAxisLockPosition;

	public GameObject LeftAxis;

	public GameObject RightAxis;

	private const float fudge = 0.4f;

	/// <summary>
	/// Starts with the motors on and turns on bounds checking after 0.3 s.
	/// </summary>
	private void Start()
	{
		this.TurnOnSpringMotors();
		base.Invoke("StartCheckBounds", 0.3f);
	}

	/// <summary>
	/// Acts only when show is true, emitting three particles from each wind system.
	/// </summary>
	private void ShowWindClouds(bool show)
	{
		if (show)
		{
			foreach (GameObject windParticle in this.WindParticles)
			{
				windParticle.GetComponent<ParticleSystem>().Emit(3);
			}
		}
	}

	private void OnClick()
	{
		Debug.Log("Click event");
		if (!this.MachineIsCurrentlySpinning)
		{
			this.ShowWindClouds(true);
			this.MachineIsCurrentlySpinning = true;
			this.leftSpinner.totalTime = 0f;
			this.rightSpinner.totalTime = 0f;
			this.LeverParticleSystem.GetComponent<ParticleSystem>().Emit(20);
			this.LeverRotation.PlayForward();
			this.mouseActions.enabled = false;
			// The spin starts 0.1 s after the lever moves; the motors are released on the next
			// line, in the same frame.
			base.Invoke("SpinTheWheel", 0.1f);
			this.TurnOnSpringMotors(false);
			AudioService.Instance.SFX.PlaySound("SND_UI_RA_FictionEngine-PressButton", base.transform, 1f, 0f, true);
		}
	}

	/// <summary>
	/// Bounds checking is paused during the spin and turned back on at 1.4 s, just after mouse
	/// input returns at 1.2 s. Both flags are cleared before the coroutines start, so a win needs
	/// fresh results from both sets.
	/// </summary>
	public void SpinTheWheel()
	{
		this.fictionEngineConstructor.CheckingIfOutOfBounds(false);
		this.leftSpinner.SetRotationsPerSecond(new Vector3(0f, 0f, -1.8f));
		this.rightSpinner.SetRotationsPerSecond(new Vector3(0f, 0f, 1.8f));
		this.leftSpinner.enabled = true;
		this.rightSpinner.enabled = true;
		base.Invoke("SwitchOnMouseActions", 1.2f);
		base.Invoke("StartCheckBounds", 1.4f);
		this.AllFictionPiecesInPlace = false;
		this.AllFactPiecesInPlace = false;
		base.StartCoroutine(this.DetatchJoints(this.RetrieveJoints(true), true));
		base.StartCoroutine(this.DetatchJoints(this.RetrieveJoints(false), false));
	}

	private FictionEnginePiece[] RetrieveJoints(bool fictionEngine)
	{
		if (fictionEngine)
		{
			return this.FictionEnginePieces.GetComponentsInChildren<FictionEnginePiece>();
		}
		FictionEnginePiece[] componentsInChildren = this.FactEnginePieces.GetComponentsInChildren<FictionEnginePiece>();
		UnityEngine.Debug.Log("number = " + componentsInChildren.Length);
		return componentsInChildren;
	}

	/// <summary>
	/// Checks one piece every 0.1 s, and AssessIfInCorrectMachine unhooks any wrong piece. Each
	/// coroutine stores only its own flag, so the one that finishes second sees both results.
	/// Example: 6 fiction and 4 fact pieces finish after about 0.6 s and 0.4 s, so the fiction
	/// coroutine can call WinState. An empty set counts as all correct.
	/// </summary>
	private IEnumerator DetatchJoints(FictionEnginePiece[] j, bool fictionEngine)
	{
		bool allPiecesCorrectlyAssigned = true;
		FictionEnginePiece[] array = j;
		for (int i = 0; i < array.Length; i++)
		{
			FictionEnginePiece piece = array[i];
			if (!piece.AssessIfInCorrectMachine())
			{
				allPiecesCorrectlyAssigned = false;
			}
			yield return new WaitForSeconds(0.1f);
		}
		if (fictionEngine)
		{
			this.AllFictionPiecesInPlace = allPiecesCorrectlyAssigned;
		}
		else
		{
			this.AllFactPiecesInPlace = allPiecesCorrectlyAssigned;
		}
		if (this.AllFactPiecesInPlace && this.AllFictionPiecesInPlace)
		{
			this.WinState();
		}
		yield break;
	}

	/// <summary>
	/// Speeds both spinners up and cancels the pending return of mouse input, so the board stays
	/// locked. It also shows both rays, completes the current learning activity and disables this
	/// button's collider.
	/// </summary>
	private void WinState()
	{
		this.leftSpinner.totalTime = 0f;
		this.rightSpinner.totalTime = 0f;
		this.leftSpinner.SetRotationsPerSecond(new Vector3(0f, 0f, -2f));
		this.rightSpinner.SetRotationsPerSecond(new Vector3(0f, 0f, 2f));
		base.CancelInvoke("SwitchOnMouseActions");
		this.RayOne.SetActive(true);
		this.RayTwo.SetActive(true);
		ResistanceAcademy.LearningMachineController.Instance.CompleteCurrentActivity();
		base.GetComponent<BoxCollider>().enabled = false;
	}

	/// <summary>
	/// Ends a spin: allows new clicks, restores mouse input and plays the lever tween back.
	/// </summary>
	private void SwitchOnMouseActions()
	{
		this.MachineIsCurrentlySpinning = false;
		this.mouseActions.enabled = true;
		this.LeverRotation.PlayReverse();
	}

	private void StartCheckBounds()
	{
		this.fictionEngineConstructor.CheckingIfOutOfBounds(true);
	}

	private void TurnOnSpringMotors()
	{
		this.TurnOnSpringMotors(true);
	}

	/// <summary>
	/// With true, the motors go on and a lock-down coroutine starts for each axis. With false, the
	/// motors go off, both bodies become non-kinematic, and TurnOnSpringMotors is scheduled for 1.3
	/// s later.
	/// </summary>
	public void TurnOnSpringMotors(bool state)
	{
		this.jointLHS.useMotor = state;
		this.jointRHS.useMotor = state;
		if (state)
		{
			base.StartCoroutine(this.LockdownLeftAxis());
			base.StartCoroutine(this.LockDownRightAxis());
		}
		else
		{
			this.jointLHS.GetComponent<Rigidbody2D>().isKinematic = false;
			this.jointRHS.GetComponent<Rigidbody2D>().isKinematic = false;
			base.Invoke("TurnOnSpringMotors", 1.3f);
		}
	}

	/// <summary>
	/// Accepts the angle when its floor or ceiling equals the lock position, which is within one
	/// degree. Example: a lock of 90 accepts 89.3 (ceiling 90) and 90.7 (floor 90) but not 88.9.
	/// localEulerAngles reports 0..360, so the lock position must lie in that range.
	/// </summary>
	public bool leftEngineInSuitableLockPosition
	{
		get
		{
			return Mathf.FloorToInt(this.LeftAxis.transform.localEulerAngles.z) == this.LeftAxisLockPosition || Mathf.CeilToInt(this.LeftAxis.transform.localEulerAngles.z) == this.LeftAxisLockPosition;
		}
	}

	public bool rightEngineInSuitableLockPosition
	{
		get
		{
			return Mathf.FloorToInt(this.RightAxis.transform.localEulerAngles.z) == this.RightAxisLockPosition || Mathf.CeilToInt(this.RightAxis.transform.localEulerAngles.z) == this.RightAxisLockPosition;
		}
	}

	/// <summary>
	/// Lets physics turn the axis and checks every 0.2 s, then freezes it as kinematic once it is
	/// near the lock angle. A fast-moving axis can pass the one-degree window between checks and is
	/// caught on a later pass.
	/// </summary>
	private IEnumerator LockdownLeftAxis()
	{
		this.jointLHS.GetComponent<Rigidbody2D>().isKinematic = false;
		while (!this.leftEngineInSuitableLockPosition)
		{
			yield return new WaitForSeconds(0.2f);
		}
		this.jointLHS.GetComponent<Rigidbody2D>().isKinematic = true;
		yield break;
	}

	private IEnumerator LockDownRightAxis()
	{
		this.jointRHS.GetComponent<Rigidbody2D>().isKinematic = false;
		while (!this.rightEngineInSuitableLockPosition)
		{
			yield return new WaitForSeconds(0.2f);
		}
		this.jointRHS.GetComponent<Rigidbody2D>().isKinematic = true;
		yield break;
	}
}
