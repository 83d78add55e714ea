/*
 * Its TriggerImpl only writes a log line, so firing it runs the conditions and actions with no
 * extra step.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerDefaultItemResponse : Trigger
    {
        protected override void TriggerImpl(InteractionContext context = null)
        {
            Debug.Log("DEFAULT ITEM TRIGGER called");
        }


    }
}
