/*
 * Holds tweens for two stage markers and a pointer arrow, reached through a static instance set in
 * Start. SetSlider flips both the stage-three marker and the arrow to their other direction.
 */
using UnityEngine;

public class IconTweenController : MonoBehaviour
{	
	public static IconTweenController instance;

	public TweenPosition Stage1Babel;

	public TweenPosition Stage3Babel;


	public TweenRotation BabelPointerArrow;


	// Use this for initialization
	void Start () 
	{
		instance = this;
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}


	public void SetStage1()
	{
		Stage1Babel.PlayForward();
	}


	public void SetStage3()
	{
		Stage3Babel.PlayForward();
	}

	public void SetSlider()
	{
		Stage3Babel.Toggle();

		BabelPointerArrow.Toggle();
	}
}
