/*
 * When it starts, waits for auto-login into roomName plus one more frame, then fires this
 * trigger's actions.
 */
using UnityEngine;
using System.Collections;

public class TriggerOnLoaded : InteractionSystem.Triggers.Trigger
{
	public string roomName = "";
	
	bool started = false;
	
	private IEnumerator Start()
	{
		// Skips the sequence if it has already completed.
		if (started) yield break;
		yield return StartCoroutine(GameCore.Instance.AutoLogin(roomName));
		yield return 0;
		TriggerActions();
		started = true;
	}
}
