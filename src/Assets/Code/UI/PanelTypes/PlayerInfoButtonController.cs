/*
 * Drives one button of a fanned-out set. Setup stores a z spin speed and plays the Y-position
 * tween, whose finish callback turns on spinning in Update. Each frame adds smoothed time to
 * elapsedTime and spins the button until that total passes totalTime, counter-rotating the icon as
 * it goes.
 */
using UnityEngine;

public class PlayerInfoButtonController : MonoBehaviour
{
    private float elapsedTime;
    private Transform _mTrans;
    public Vector3 rotationsPerSecond = new Vector3(0f, 0f, 0f);
    public float totalTime = 1;
    public TweenPosition yPositionTween;
    public bool startSpinning = false;
    public Transform iconTransform;

    private Transform mTrans
    {
        get
        {
            if (!_mTrans)
            {
                _mTrans = transform;
            }
            return _mTrans;
        }
    }

    public void Setup(float zRotation)
    {
        rotationsPerSecond.z = zRotation;

        RaiseYPosition();
    }

    void Update()
    {
        if (startSpinning)
        {
            ApplyDelta(Time.smoothDeltaTime, totalTime);
        }
    }

    public void RaiseYPosition()
    {
        EventDelegate.Add(yPositionTween.onFinished, ApplySpin);
        yPositionTween.PlayForward();
    }

    public void ApplySpin()
    {
        startSpinning = true;
    }

    /// <summary>
    /// The rate is in turns per second: with z at 0.3 and a delta of 0.02, delta becomes 7.2 and
    /// the button turns 0.3 × 7.2 = 2.16 degrees this frame.
    /// </summary>
    public void ApplyDelta(float delta, float totalTime)
    {
        elapsedTime += delta;

        if (elapsedTime <= totalTime)
        {
            delta *= 360f;

            Quaternion rot = Quaternion.Euler(rotationsPerSecond*delta);
            mTrans.rotation = mTrans.rotation*rot;

            // Sets the icon's local rotation to the inverse of this transform's world rotation.
            iconTransform.localRotation = Quaternion.Inverse(mTrans.rotation);
        }
        else
        {
            startSpinning = false;
        }
    }
}
