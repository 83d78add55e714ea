/*
 * Plays a TweenPosition forward on hover and in reverse on exit, taking it from the same
 * GameObject when none is assigned.
 */
using UnityEngine;

public class UIOnHoverEvent : MonoBehaviour
{
    public TweenPosition tween;

    private void Start()
    {
        if (!tween)
        {
            tween = this.GetComponent<TweenPosition>();
        }
        if (!tween)
        {
            Debug.LogWarning("Tween not assigned");
        }
    }

    public void OnHover(bool isOver)
    {
        if (isOver)
        {
            tween.PlayForward();
        }
        else
        {
            tween.PlayReverse();
        }
    }
}
