/*
 * Runs the actions on the first Start and again on every later enable. The started flag stops the
 * enable that comes before Start from firing a second time.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerStartOrEnable : Trigger
    {
        bool started;

        void Start()
        {
            if (started) return;
            TriggerActions();
            started = true;
        }

        void OnEnable()
        {
            if (!started) return;
            TriggerActions();
        }
    }
}
