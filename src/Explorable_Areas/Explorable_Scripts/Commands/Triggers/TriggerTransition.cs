/*
 * Runs the actions when an OnTransition message reaches this object.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerTransition : Trigger
    {
        void OnTransition()
        {
            TriggerActions();
        }

    }
}
