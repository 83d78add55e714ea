/*
 * Drives the conveyor lever while this widget is held. NGUI's OnPress sets a flag, and on every
 * frame the flag is set, Update moves the lever left or right according to isLeft.
 */
using UnityEngine;

public class LeverTouchEventHandler : MonoBehaviour 
{
    public bool isLeft = true; 
    public float interval = .25f; //seconds

    private bool mIsPressed = false;
    public float mNextClick = 0f;

    void OnPress (bool isPressed) 
    {
        mIsPressed = isPressed;

        mNextClick = Time.realtimeSinceStartup + interval;
    }

    void Update()
    {

        if (mIsPressed)
        {
            mNextClick = Time.realtimeSinceStartup + interval;
            
            if(isLeft)
            {
                ConveyorBeltLeverController.instance.LeverMoveLeft();
            }
            else
            {
                ConveyorBeltLeverController.instance.LeverMoveRight();
            }
        }
    }
}
