/*
 * Provides a scene-wide physics effects controller that spawns impact prefabs at collision points
 * and runs a brief slow-motion effect. Awake stores the component in a static field that
 * FictionEnginePiece reaches through instance, so instance stays null until Awake has run.
 */
using System;
using System.Collections;
using UnityEngine;

public class FictionEnginePhysicsController : MonoBehaviour
{
	private static FictionEnginePhysicsController _instance;

	public GameObject CollisionObject;

	public GameObject FloorCollisionObject;

	private float slowMotionSpeed = 0.4f;

	private float currentGameSpeed = 1f;

	private bool routineRunning;

	public static FictionEnginePhysicsController instance
	{
		get
		{
			return FictionEnginePhysicsController._instance;
		}
	}

	private void Awake()
	{
		// If several of these exist, the last one to wake becomes the instance.
		FictionEnginePhysicsController._instance = this;
	}

	/// <summary>
	/// Chooses the prefab by collision type; any other value spawns nothing.
	/// </summary>
	public void SpawnCollisionObject(Vector2 position, CollisionType collision = CollisionType.PicketCollision)
	{
		if (collision == CollisionType.PicketCollision)
		{
			UnityEngine.Object.Instantiate<GameObject>(this.CollisionObject).transform.position = position;
		}
		if (collision == CollisionType.FloorCollision)
		{
			UnityEngine.Object.Instantiate<GameObject>(this.FloorCollisionObject).transform.position = position;
		}
	}

	public void CallSlowDownEffect()
	{
		base.StartCoroutine(this.SlowDown());
	}

	/// <summary>
	/// Drops the time scale to 0.2, holds, then adds 0.1 every 0.2 s until it reaches 1. A call
	/// made while this is running ends at once. WaitForSeconds counts scaled time, so at 0.2 the
	/// 0.3 s hold lasts 1.5 s of real time.
	/// </summary>
	private IEnumerator SlowDown()
	{
		if (!this.routineRunning)
		{
			this.routineRunning = true;
			this.currentGameSpeed = 0.2f;
			this.AdjustSpeedOfTime(this.currentGameSpeed);
			yield return new WaitForSeconds(0.3f);
			while (this.currentGameSpeed < 1f)
			{
				this.currentGameSpeed += 0.1f;
				this.AdjustSpeedOfTime(this.currentGameSpeed);
				yield return new WaitForSeconds(0.2f);
			}
			// Only the stored speed is snapped to exactly 1; Time.timeScale keeps the last value
			// set inside the loop.
			this.currentGameSpeed = 1f;
			this.routineRunning = false;
		}
		yield break;
	}

	private void AdjustSpeedOfTime(float rate)
	{
		Time.timeScale = rate;
		// Scales the physics step along with time (0.02 s at normal speed), so there are as many
		// physics steps per real second. Example: rate 0.2 gives 0.004 s.
		Time.fixedDeltaTime = rate * 0.02f;
		Debug.Log("Speed : a" + Time.timeScale);
	}

	private void Update()
	{
		if (Input.GetKeyDown("space"))
		{
			Debug.Log("pressed");
		}
	}
}
