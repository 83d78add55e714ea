/*
 * Scrolls a UIScrollView sideways by adding small amounts of momentum while a lever is held, and
 * plays the matching lever tween forward. In any frame that has no lever call, both lever tweens
 * play back.
 */
using UnityEngine;

public class ConveyorBeltLeverController : MonoBehaviour 
{
    public static ConveyorBeltLeverController instance;

    public TweenRotation LeftOn;
    public TweenRotation RightOn;

    public UIDragScrollView DragScrollViewLink;
    public UIScrollView ScrollViewLink;

    private Vector3 momentum;

    private bool moving;

	// Use this for initialization
	void Start () 
    {
        ConveyorBeltLeverController.instance = this;
	}
	
    public void LeverMoveLeft()
    {
        UICamera.selectedObject = ScrollViewLink.gameObject;

        var clipRange = this.ScrollViewLink.panel.finalClipRegion;
        var b = this.ScrollViewLink.bounds;
        // x is half the clip width, or the screen width when the clip has no width. For example,
        // with the clip centred at 0 and 400 wide, the left move applies only while the content's
        // left edge lies past -200.
        float x = (clipRange.z == 0f) ? Screen.width : (clipRange.z * 0.5f);

        if ( b.min.x < (clipRange.x - x) )
        {
            momentum = this.ScrollViewLink.currentMomentum;
            momentum.x += 0.01f;
            ScrollViewLink.currentMomentum = momentum;
            LeftOn.PlayForward();
            moving = true;
        }
    }



    public void LeverMoveRight()
    {
        UICamera.selectedObject = ScrollViewLink.gameObject;
        var clipRange = this.ScrollViewLink.panel.finalClipRegion;
        var b = this.ScrollViewLink.bounds;
        float x = (clipRange.z == 0f) ? Screen.width : (clipRange.z * 0.5f);

        if ( b.max.x > (clipRange.x + x) )
        {
            momentum = this.ScrollViewLink.currentMomentum;
            momentum.x -= 0.01f;
            ScrollViewLink.currentMomentum = momentum;
            RightOn.PlayForward();
            moving = true;
        }
    }





    void Update ()
    {
        
        if(!moving)
        {
            LeftOn.PlayReverse();
            RightOn.PlayReverse();
        }
        
    }
    void LateUpdate()
    {
         // The flag is cleared after every Update, so moving reflects only lever calls made during
         // the current frame.
         moving = false;
    }
}
