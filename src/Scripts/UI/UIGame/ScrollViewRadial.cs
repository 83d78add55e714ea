using UnityEngine;

// The inventory cog bar's scroll view: it turns about its z axis by the momentum that drags, the scroll
// wheel and the bar's page shifts give it (a positive one clockwise), the momentum dies away, and a restricted direction stops it.
// Each turn tells the bar controller the new angle (DegreeShift), which moves the items along the cogs.
public class ScrollViewRadial : MonoBehaviour
{
    public float momentumAmount = 35f;
    public float scrollWheelFactor = 0.25f;
    public float dampenStrength = 9f;
    public float degreesPerMomentum = 225f;

    public bool restrictClockwiseMovement;
    public bool restrictCounterClockwiseMovement;

    [HideInInspector] public bool isAutoScrolling;
    [HideInInspector] public bool mShouldMove;
    [HideInInspector] public Vector3 mMomentum = Vector3.zero;
    [HideInInspector] public Vector3 currentMomentum = Vector3.zero;

    bool mPressed;
    UIInventoryBarController mController;

    public void Press(bool pressed)
    {
        mPressed = pressed;
        mShouldMove = true;
        if (pressed) { currentMomentum = Vector3.zero; mMomentum = Vector3.zero; isAutoScrolling = false; }
    }

    public void Drag()
    {
        if (!enabled || UICamera.currentTouch == null) return;
        float delta = UICamera.currentTouch.delta.x * momentumAmount * 0.0001f;
        if (Restricted(delta)) { currentMomentum = Vector3.zero; return; }
        Turn(delta * degreesPerMomentum / dampenStrength);
        currentMomentum = Vector3.Lerp(currentMomentum, new Vector3(delta, 0f, 0f), 0.67f);
    }

    public void Scroll(float delta)
    {
        if (!enabled) return;
        mShouldMove = true;
        mMomentum += new Vector3(delta * scrollWheelFactor, 0f, 0f);
    }

    bool Restricted(float delta)
    {
        return (delta > 0f && restrictClockwiseMovement) || (delta < 0f && restrictCounterClockwiseMovement);
    }

    void Turn(float degrees)
    {
        Vector3 e = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(e.x, e.y, Mathf.Repeat(e.z - degrees, 360f));
        if (mController == null) mController = GetComponentInParent<UIInventoryBarController>();
        if (mController != null) mController.DegreeShift(transform.localEulerAngles.z);
    }

    void LateUpdate()
    {
        if (mMomentum.x != 0f) { currentMomentum += mMomentum; mMomentum = Vector3.zero; }
        if (mPressed || Mathf.Abs(currentMomentum.x) < 1e-4f) { if (!mPressed) { currentMomentum = Vector3.zero; mShouldMove = false; } return; }
        if (Restricted(currentMomentum.x)) { currentMomentum = Vector3.zero; return; }
        float dt = Time.deltaTime, decay = Mathf.Exp(-dampenStrength * dt);
        Turn(currentMomentum.x * degreesPerMomentum * (1f - decay) / dampenStrength);
        currentMomentum *= decay;
    }
}
