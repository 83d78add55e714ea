using UnityEngine;
using System.Collections;

public class CrossFadeIntro : MonoBehaviour 
{
	public Camera camera1;
	public Camera camera2;

	public float fadeTime = 2f;   // The time for each crossfade.

	private bool inProgress;    // Whether we're currently crossfading the images.

	private bool swap;
	
	public bool TriggerFade;

	public void FadeIntoIntroSequence(Camera cameraToFadeFrom)
	{
		StartCoroutine(ScreenWipe.use.CrossFadePro(cameraToFadeFrom, camera1, 0.5f));
	}

	public void StartFade() 
	{
		StartCoroutine(DoFade());        
	}

	/// <summary>
	/// Each call reverses direction: the first fades camera1 to camera2, the next fades camera2 to
	/// camera1.
	/// </summary>
	IEnumerator DoFade()
	{
		// If there's already a fade in process, stop.
		if (inProgress)
		{
			yield break;
		}
		inProgress = true;

		swap = !swap;

		yield return StartCoroutine(ScreenWipe.use.CrossFadePro(swap ? camera1 : camera2, swap ? camera2 : camera1, fadeTime));

		// The fading is no longer in progress.
		inProgress = false;
	}
}
