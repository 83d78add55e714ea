/*
 * Fires the actions every time the component is enabled, including its first activation.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerOnEnable : Trigger
    {
        void OnEnable()
        {
            TriggerActions();
        }
    }
}
