/*
 * Animates typing dots: Show(true) activates parentObj and starts a loop that hides all dots, then
 * reveals them one at a time; Show(false) stops that loop and hides parentObj.
 */
using UnityEngine;
using System.Collections;

public class TypingIndicator : MonoBehaviour {

	[SerializeField]GameObject parentObj;
	[SerializeField]GameObject[] dots;
	[SerializeField] float pauseTimeBetweenDots = 0.5f;

	IEnumerator animateCoroutine;
	
	public void Show(bool show) {
		if (show) {
			parentObj.SetActive (true);
			animateCoroutine = AnimateCoroutine ();
			StartCoroutine (animateCoroutine);
		} else {
			if (animateCoroutine != null) {
				StopCoroutine (animateCoroutine);
			}
			parentObj.SetActive (false);
		}
		
	}
	IEnumerator AnimateCoroutine() {
		while (true) {
			HideAllDots ();
			
			// For example, 3 dots at 0.5 s give a 2 s cycle: one blank pause plus one pause per
			// dot.
			yield return new WaitForSeconds (pauseTimeBetweenDots);
			for (int i = 0; i < dots.Length; i++) {
				dots [i].SetActive (true);
				yield return new WaitForSeconds (pauseTimeBetweenDots);
			}
			
		}
	}

	void HideAllDots() {
		foreach(GameObject dot in dots) {
			dot.SetActive(false);
		}
	}
}
