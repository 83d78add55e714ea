/*
 * Destroys its GameObject timeBeforeDestroy seconds after Start begins.
 */
using System.Collections;
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour
{
	public float timeBeforeDestroy = 1;

	IEnumerator Start()
	{
		yield return new WaitForSeconds(timeBeforeDestroy);
		Destroy(gameObject);
	}
}
