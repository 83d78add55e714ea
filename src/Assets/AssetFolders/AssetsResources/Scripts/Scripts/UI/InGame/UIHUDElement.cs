/*
 * Toggles a HUD widget between shown and hidden. It plays its Animation when one is assigned, or
 * found on the same GameObject at Start, and otherwise switches the GameObject on or off.
 * isShowing guards every call, so a repeated Show or Hide does nothing, and the SkipAnim variants
 * also set the first animation state's time.
 */
using UnityEngine;

public class UIHUDElement : MonoBehaviour {

    public bool isShowing = false;
    public Animation animation;

    protected virtual void Start() {
        if (!animation)
            animation = GetComponent<Animation>();
    }

    public virtual void Show() {
        if (!isShowing) {
            if (animation) {
                animation.Reset();
                animation.Play();
            }
            else {
                gameObject.SetActive(true);
            }

            isShowing = true;
        }
    }

    public virtual void ShowSkipAnim() {
        if (!isShowing) {
            if (animation) {
                animation.Reset();
                animation.Play();

                // Only the first AnimationState is moved: the loop breaks after one pass, so time
                // 1 is set on that state alone.
                foreach (AnimationState state in animation) {
                    state.time = 1f;
                    break;
                }
            }
            else {
                gameObject.SetActive(true);
            }
            isShowing = true;
        }
    }

    public virtual void Hide() {
        if (isShowing) {
            if (animation) {
                // With an animation the GameObject is not deactivated here; only the reversed
                // animation runs.
                animation.Reverse();
            }
            else {
                gameObject.SetActive(false);
            }

            isShowing = false;
        }
    }

    public virtual void HideSkipAnim() {
        if (isShowing) {
            if (animation) {
                animation.Reverse();

                foreach (AnimationState state in animation) {
                    state.time = 0;
                    break;
                }
            }
            else {
                gameObject.SetActive(false);
            }

            isShowing = false;
        }
    }
}
