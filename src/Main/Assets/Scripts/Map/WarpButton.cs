/*
 * Forwards NGUI hover and click events from the warp button to its WarpPanel, which changes the
 * region icon's spin or starts travel.
 */
using UnityEngine;

namespace Map
{
    public class WarpButton : MonoBehaviour
    {
        public WarpPanel warpPanel;

        public void OnHover(bool isOver)
        {
            warpPanel.warpBeingHovered = isOver;
        }

        public void OnClick()
        {
            warpPanel.WarpButtonClicked();
        }
    }
}
