/*
 * Switches an avatar view between full body and head by replaying one tween per view; viewTweens
 * is indexed by the enum value, so Full uses element 0 and Head element 1.
 */
using UnityEngine;

public class AvatarCameraController : MonoBehaviour 
{
    [SerializeField]
    private UITweener[] viewTweens;

    private enum ViewType
    {
        Full,
        Head,
    }
    private ViewType view;

    public void ChangeViewToFull()
    {
        ChangeView(ViewType.Full);
    }

    public void ChangeViewToHead()
    {
        ChangeView(ViewType.Head);
    }

    private void ChangeView(ViewType view)
    {
        // Requests for the current view are ignored, and view starts as Full, so a first Full
        // request plays nothing.
        if (this.view == view)
        {
            return;
        }

        UITweener tween = viewTweens[(int)view];

        tween.ResetToBeginning();
        tween.PlayForward();
        this.view = view;
    }
}
