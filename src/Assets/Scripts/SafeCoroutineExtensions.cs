// Starts a coroutine wrapped in a SafeCoroutine, so an exception inside it is logged and ends only that coroutine.
using System.Collections;
using UnityEngine;

public static class SafeCoroutineExtensions
{
	public static SafeCoroutine StartSafeCoroutine(this MonoBehaviour behaviour, IEnumerator routine)
	{
		SafeCoroutine safe = new SafeCoroutine();
		safe.coroutine = behaviour.StartCoroutine(safe.InternalRoutine(routine));
		return safe;
	}
}
