/*
 * Drifts this object to random nearby points with a tween that restarts itself, and copies its
 * local position into the main camera's ExtraPosOffset each frame.
 */
using System;
using UnityEngine;

public class ExplorableRoomCameraShifter : MonoBehaviour
{
	[SerializeField]
	private TweenPosition shiftTween;
	private ExplorableRoomCamera cameraController;
	private Vector3 from;
	private Vector3 to;
	private float halfDiffY;
	private Vector2 timeRange;

	private void Awake()
    {
		from = shiftTween.from;
		to = shiftTween.to;
		// Example: from.y 0 and to.y 2 give halfDiffY 1, so each new Y is picked between 1 and 2.
		halfDiffY = (to.y - from.y) / 2f;
		timeRange = new Vector2(shiftTween.Duration * 0.66f, shiftTween.Duration);
		// Every restart begins at the origin.
		shiftTween.from = Vector3.zero;
	}

	private void Start()
	{
		RestartShiftTween();
	}

	private void Update()
	{
		if (!cameraController)
		{
			if (Camera.main)
			{
				cameraController = Camera.main.GetComponent<ExplorableRoomCamera>();
			}
		}
		else
		{
			cameraController.ExtraPosOffset = base.transform.localPosition;
		}
	}

	public void RestartShiftTween()
	{
		shiftTween.Duration = UnityEngine.Random.Range(timeRange.x, timeRange.y);
		shiftTween.to = new Vector3(UnityEngine.Random.Range(from.x, to.x), UnityEngine.Random.Range(halfDiffY, to.y), UnityEngine.Random.Range(from.z, to.z));
		shiftTween.onFinished.Add(new EventDelegate(RestartShiftTween));
		shiftTween.ResetToBeginning();
		shiftTween.PlayForward();
	}
}
