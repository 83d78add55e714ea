/*
 * Lets the actions be fired from the inspector: ticking DebugTrigger runs them once on the next
 * frame and unticks the box.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerDebug : Trigger
    {
        public bool DebugTrigger;

        void Update()
        {
            if (!DebugTrigger) return;
            DebugTrigger = false;
            TriggerActions();

        }
    }
}
