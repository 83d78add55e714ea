using System.Collections;
using Transition;
using UnityEngine;

// A room exit: while the player stands in it a countdown shows (LevelTransitionController), then the portal sends
// OnTransition to its object, whose TriggerTransition runs the change-room actions. A click on the timer goes at once.
[RequireComponent(typeof(Collider))]
public class RoomPortalTrigger : MonoBehaviour
{
	public string targetRoomID;
	public int DelayTime = 2;

	bool startedCountdown;

	void OnTriggerStay(Collider other)
	{
		if (other.tag != "Player" || startedCountdown || !CanTransition())
			return;

		startedCountdown = true;
		StartCoroutine("BeginCountdown");
	}

	void OnTriggerExit(Collider other)
	{
		if (other.tag == "Player" && startedCountdown)
			StopCountdown();
	}

	void OnDisable()
	{
		if (startedCountdown && LevelTransitionController.instance != null)
			StopCountdown();
	}

	bool CanTransition()
	{
		return enabled && GameCore.IsCreated && GameCore.Instance.LocalUser != null && !TransitionManager.IsTransitioning;
	}

	IEnumerator BeginCountdown()
	{
		LevelTransitionController.instance.ShowTimer(true);
		LevelTransitionController.instance.setCountdownTimer(DelayTime, Map.RegionController.GetRoomName(targetRoomID), this);
		yield return new WaitForSeconds(DelayTime - 0.3f);
		MakeTransition();
	}

	void StopCountdown()
	{
		startedCountdown = false;
		StopCoroutine("BeginCountdown");
		LevelTransitionController.instance.ShowTimer(false);
	}

	public void MakeTransition()
	{
		bool canTransition = CanTransition();
		if (startedCountdown)
			StopCountdown();
		if (canTransition)
			gameObject.SendMessage("OnTransition", SendMessageOptions.DontRequireReceiver);
	}
}
