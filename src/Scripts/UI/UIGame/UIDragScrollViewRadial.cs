/*
 * Forwards NGUI press, drag and scroll events from this object to a ScrollViewRadial, using the
 * assigned one or else the nearest one found among its parents.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Drag Scroll View")]
public class UIDragScrollViewRadial : MonoBehaviour
{
    public ScrollViewRadial scrollViewRadial;

    [HideInInspector]
    [SerializeField] private ScrollViewRadial draggablePanel;
    Transform mTrans;
    ScrollViewRadial mScroll;
    bool mAutoFind = false;

    void OnEnable ()
    {
        mTrans = transform;

        // Moves a value left in the hidden serialized draggablePanel field into scrollViewRadial
        // and clears the old field, so the move happens only once.
        if (scrollViewRadial == null && draggablePanel != null)
        {
            scrollViewRadial = draggablePanel;
            draggablePanel = null;
        }

        if (mAutoFind || mScroll == null)
        {
            FindScrollView();
        }
    }
    void FindScrollView ()
    {
        // Keeps a view that is already assigned and searches the parents only when the field is
        // empty.
        if (scrollViewRadial == null) scrollViewRadial = GetComponentInParent<ScrollViewRadial>();
    }
    void Start ()
    {
        FindScrollView();
    }

    void OnPress (bool pressed)
    {
        if (mAutoFind && mScroll != scrollViewRadial)
        {
            mScroll = scrollViewRadial;
            mAutoFind = false;
        }

        if (scrollViewRadial && enabled && NGUITools.GetActive(gameObject))
        {
            scrollViewRadial.Press(pressed);

            if (!pressed && mAutoFind)
            {
				Debug.Log ("Radial Scroll View not assigned");
            }
        }
    }
    
    void OnDrag (Vector2 delta)
    {
        // The delta is not passed on, because ScrollViewRadial.Drag is called with no arguments.
        if (scrollViewRadial && NGUITools.GetActive(this)) scrollViewRadial.Drag();
    }

    void OnScroll (float delta)
    {
        if (scrollViewRadial && NGUITools.GetActive(this)) scrollViewRadial.Scroll(delta);
    }
}
