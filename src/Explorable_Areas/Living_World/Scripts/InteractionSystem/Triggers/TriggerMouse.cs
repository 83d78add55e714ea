/*
 * Fires the actions when Unity reports a mouse press on this object's collider.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerMouse : Trigger
    {
        public enum MouseType
        {
            MouseDown,
            MouseUp,
            MouseHold
        }

        public MouseType MType;

        void OnMouseDown()
        {
            TriggerActions();
        }
    }
}
