/*
 * Detects a one-finger long press as a "secondary action" and exposes it through a persistent
 * singleton that is created on first access. Update adds up hold time for the first touch. It
 * raises a one-frame flag when the finger has stayed within 2 pixels after the hold threshold, and
 * it resets on touch end. HasSecondaryActionOccurred reads that flag on touch devices and
 * otherwise compares UICamera's current touch ID with -2.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    private static InputManager _instance;

    public static InputManager Instance
    {
        get
        {
            // Unity's bool conversion treats a destroyed instance as missing, so a new host object
            // is built after one is destroyed.
            if (!_instance)
            {
                GameObject go = new GameObject("_InputManager");

                DontDestroyOnLoad(go);
                _instance = go.AddComponent<InputManager>();
            }

            return _instance;
        }
    }

    private const float _tapHoldDuration = 0.3f;
    private float _currentTapHoldTime = 0.0f;
    private bool _secondaryActionTrigger;

    private Vector2 _previousInputPosition;

    void Update()
    {
        // Cleared at the start of every frame, so the flag stays true for at most one Update after
        // it fires.
        _secondaryActionTrigger = false;

        if (Input.touchCount > 0)
        {
            // The timer grows on every frame that has a touch, moving or not, and resets only when
            // the action fires or the touch ends. Example: a finger held still for 0.35 s fires
            // once, then fires again about every 0.3 s.
            _currentTapHoldTime += Time.deltaTime;

            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began ||
            	touch.phase == TouchPhase.Stationary ||
                touch.phase == TouchPhase.Moved)
            {
                Vector2 inputPos = touch.position;
                Vector2 diff = inputPos - _previousInputPosition;
                if (diff.magnitude < 2 && _currentTapHoldTime > _tapHoldDuration)
                {
                    _currentTapHoldTime = 0.0f;
                    _secondaryActionTrigger = true;
                }

                _previousInputPosition = inputPos;
            }
            else if (touch.phase == TouchPhase.Ended ||
                     touch.phase == TouchPhase.Canceled)
            {
                _currentTapHoldTime = 0.0f;
                _secondaryActionTrigger = false;
                _previousInputPosition.x = 0.0f;
                _previousInputPosition.y = 0.0f;
            }
        }
    }

    public bool HasSecondaryActionOccurred()
    {
        bool secondaryActionOccured = false;

        if (Utils.IsTouch)
        {
            secondaryActionOccured = _secondaryActionTrigger;
        }
        else
        {
            secondaryActionOccured = UICamera.currentTouchID == -2;
        }

        return secondaryActionOccured;
    }
}
