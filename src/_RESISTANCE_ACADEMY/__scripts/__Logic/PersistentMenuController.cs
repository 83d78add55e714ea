/*
 * Drives a persistent menu's tweens and its bible panel from button handlers, reaching other
 * controllers through their static instances. bibleOut tracks whether the bible counts as open.
 * ToggleBible flips it and toggles whichever bible tween matches Overwatch's current position, so
 * ShowBible acts only while the bible is closed. The component publishes itself as instance in
 * Start.
 */
using UnityEngine;


public class PersistentMenuController : MonoBehaviour
{
	public TweenPosition storyTitleItemTween;
	public TweenPosition UIGridWindowTween;
	public TweenPosition controlPadTween;

	public TweenPosition bibleLargeToggle;
	public TweenPosition bibleSmallToggle;
	public TweenPosition audioToggle;
	public TweenPosition comicToggle;

	
	
	private bool bibleOut;

	public static PersistentMenuController instance;
	
	public void HomeButtonClicked()
	{
		MenuElementController.instance.ResetStrip();
		MenuElementController.instance.PlayStrip();
		
		// Only the small bible tween is reversed here, and the bible is then marked closed.
		bibleSmallToggle.PlayReverse();
		
		bibleOut = false;
	}
	
	private void ResetAndPlayBridgeTweens()
	{
		MenuElementController.instance.ResetStrip();
		MenuElementController.instance.PlayStrip();
		
		storyTitleItemTween.ResetToBeginning();
		storyTitleItemTween.PlayForward();
		
		UIGridWindowTween.ResetToBeginning();
		UIGridWindowTween.PlayForward();
		controlPadTween.ResetToBeginning();
		controlPadTween.PlayForward();
	}

	void Start()
	{
		// Other scripts can reach this component through instance only after Start has run.
		instance = this;
	}
	
	
	// Update is called once per frame
	void Update ()
	{

	}
	
	public void ShowIcons()
	{
		ShowBibleIcon();

	}

	public void ShowBibleIcon()
	{
		IconTweenController.instance.SetStage1();

	}
	
	public void ToggleBible()
	{
		bibleOut = !bibleOut;

		AccordingBible().Toggle();
	}
	
	public void ShowBible()
	{
		if(!bibleOut)
		{
			Debug.Log("Enters");
			ToggleBible();
		}
	}
	
	public TweenPosition AccordingBible()
	{
		Debug.Log("AccordingBible == "+ResistanceAcademy.Overwatch.instance.currentPosition);
		// The large toggle is used only at position "bridge"; every other position gets the small
		// one.
		if(ResistanceAcademy.Overwatch.instance.currentPosition=="bridge")
		{
			return bibleLargeToggle;
		}
		else
		{
			return bibleSmallToggle;
		}
	}
	
	public void BlockingMenu(bool b)
	{
		// true closes the menu strip and false opens it.
		if(b)
		{
			MenuElementController.instance.CloseStrip();	
		}
		else
		{
			MenuElementController.instance.OpenStrip();	
		}
	}
	
}
