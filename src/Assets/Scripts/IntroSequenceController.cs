/*
 * Controls an intro animation that can stop at chosen points: PausePoint fades in two continue
 * texts and slows the Animator to a halt, and any left click restores normal speed and hides the
 * texts. IntroSequenceFinished hands control back to MainMenu.
 */
using UnityEngine;

public class IntroSequenceController : MonoBehaviour
{
	public Animator anim;
	public GameObject nextText1;
	public GameObject nextText2;
	public MainMenu mainMenu;
	void Start () 
	{
		HideNextText ();

		// When no menu is assigned, it is looked up by the object name MainMenu, and a warning is
		// logged.
		if (mainMenu == null) 
		{
			GameObject go = GameObject.Find ("MainMenu");
			mainMenu = go.GetComponent<MainMenu> ();

			Debug.LogWarning ("MainMenu var not assigned in inspector for intro sequence clip.");
		}
	}

	void Update ()
	{
		if (Input.GetMouseButtonDown(0)) 
		{
			ResumeIntro ();
		}
	}

	void HideNextText ()
	{
		nextText1.SetActive (false);
		nextText2.SetActive (false);
	}

	public void PausePoint ()
	{
		SlowAnimatorSpeed ();
		ShowContinueButtons ();
	}

	public void ResumeIntro ()
	{
		CancelInvoke ("SlowAnimatorSpeed");
		anim.speed = 1f;
		HideNextText ();
	}

	void SlowAnimatorSpeed ()
	{
		// Speed drops by 0.1 every 0.05 seconds, so from 1 it reaches zero after about ten steps,
		// roughly half a second; ResumeIntro cancels the pending call so the slowdown stops.
		anim.speed -= 0.1f;
		if (anim.speed > 0) 
		{
			Invoke ("SlowAnimatorSpeed", 0.05f);
		}
	}

	void ShowContinueButtons ()
	{
		nextText1.SetActive (true);
		nextText2.SetActive (true);

		// Alpha is zeroed and the tweens are reset before playing, so the texts fade in from the
		// start on every pause.
		nextText1.GetComponent<UILabel> ().alpha = 0;
		nextText2.GetComponent<UILabel> ().alpha = 0;

		nextText1.GetComponent<TweenAlpha> ().ResetToBeginning();
		nextText2.GetComponent<TweenAlpha> ().ResetToBeginning();

		nextText1.GetComponent<TweenAlpha> ().PlayForward();
		nextText2.GetComponent<TweenAlpha> ().PlayForward();
	}

	public void IntroSequenceFinished ()
	{
		Debug.Log ("Finished sequence - resuming launch cycle.");
		mainMenu.EndMovieSequence ();
	}
}
