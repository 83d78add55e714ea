/*
 * Shows a UserItem in a small panel. StartTweenSouth plays either the east or the west position
 * tween and destroys the whole GameObject 1.5 seconds later, so each instance is used once.
 */
#region

using Item;
using UnityEngine;

#endregion

public class UIItemGetSmallPanel : UIGamePanel
{
    public UIUserItem Item;
    public UITweener tweenPositionEast;
    public UITweener tweenPositionWest;

    public void Populate(UserItem userItem)
    {
        Item.SetItem(userItem, false, false);
    }

    public void StartTweenSouth()
    {
        // The integer form of Random.Range excludes its maximum, so this yields 0 or 1, an even
        // split.
        if (Random.Range(0, 2) == 0)
        tweenPositionEast.PlayForward();
        else
        tweenPositionWest.PlayForward();
        Invoke("FinishHide", 1.5f);
    }

    public void SetStartPosition(Vector3 position)
    {
        if (Item.transform.parent != null)
            Item.transform.parent.position = position;
    }

    private void FinishHide()
    {
        Destroy(gameObject);
    }
}
