/*
 * Plays the first count star animations one after another, waiting delay seconds after each one.
 * count must not exceed starAnimations.Count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIBattleStars : MonoBehaviour {

	[SerializeField]
	private float delay = 0.3f;

	public List<Animation> starAnimations;

	// count is between 0-5, 0 = all stars dim, 5 = all stars bright
	public void SetStars(int count)
	{
		StartCoroutine(SetAfterDelay(count));
	}

	private IEnumerator SetAfterDelay(int count)
	{
		for (int i = 0; i < count; i++)
		{
			starAnimations[i].Play();
			yield return new WaitForSeconds(delay);
		}
	}
}
