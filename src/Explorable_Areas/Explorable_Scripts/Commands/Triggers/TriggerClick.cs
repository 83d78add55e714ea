/*
 * Runs the actions whenever Unity reports a mouse press on this object's collider.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerClick : Trigger
    {
        void OnMouseDown()
        {
            TriggerActions();
        }
    }
}
