/*
 * Shrinks a target to 80% of its starting scale over 0.1 seconds while it is pressed, and tweens
 * it back on release, using NGUI's OnPress callback and TweenScale. The target defaults to this
 * GameObject.
 */
using UnityEngine;

public class UIButtonPress : MonoBehaviour
{
    [SerializeField] private GameObject target;
    private Vector3 tweenedScale;
    private Vector3 originalScale;
    private int width;
    private int height;
    private int tweenWidth;
    private int tweenHeight;

    // Use this for initialization
    void Start()
    {
        if (!target)
        {
            target = gameObject;
        }

        // The original scale is captured once here, so later scale changes to the target are not
        // restored.
        originalScale = target.transform.localScale;

        tweenedScale = originalScale * 0.8f;
    }

    private void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            TweenScale.Begin(target, 0.1f, tweenedScale);
        }
        else
        {
            TweenScale.Begin(target, 0.1f, originalScale);
        }
    }
}
