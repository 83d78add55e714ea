/*
 * Slides four menu elements together through their position tweens, with elementsOut as the
 * tracked open state.
 */
using UnityEngine;

public class MenuElementController : MonoBehaviour
{
	public static MenuElementController instance;
	
	public TweenPosition comparisionEngineTween;
	public TweenPosition decodeTween;
	public TweenPosition resistanceTrainingTween;
	public TweenPosition missionsTween;
	
	public bool elementsOut;
	
	// Use this for initialization
	void Start ()
	{
		instance = this;
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	
	
	public void ToggleStrip()
	{
		// CloseStrip and OpenStrip call this only when elementsOut disagrees with the request, so
		// calling either one repeatedly does not toggle the tweens back.
		elementsOut = !elementsOut;
		comparisionEngineTween.Toggle ();
		decodeTween.Toggle ();
		resistanceTrainingTween.Toggle ();
		missionsTween.Toggle ();
	}
	
	public void PlayStrip()
	{
		// The flag flips even though the tweens only play forward. ResetStrip rewinds the tweens
		// without changing the flag.
		elementsOut = !elementsOut;
		comparisionEngineTween.PlayForward();
		decodeTween.PlayForward();
		resistanceTrainingTween.PlayForward();
		missionsTween.PlayForward();
	}

	public void CloseStrip()
	{
		if(elementsOut) ToggleStrip ();
	}
	public void OpenStrip()
	{
		if(!elementsOut) ToggleStrip ();
	}
	public void ResetStrip()
	{
		comparisionEngineTween.ResetToBeginning();
		decodeTween.ResetToBeginning();
		resistanceTrainingTween.ResetToBeginning();
		missionsTween.ResetToBeginning();
	}
}
