/*
 * Forwards scroll-wheel deltas on the inventory bar to the inventory touch manager.
 */
using UnityEngine;

public class InventoryBarScroller : MonoBehaviour
{
    private void OnScroll(float delta)
    {
        InventoryPanelTouchManager.Instance.OnScroll(delta);
    }
}
