/*
 * A Trigger that only carries a signalName and adds no behaviour itself.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerSignal : Trigger
    {
        public string signalName;

    }
}
