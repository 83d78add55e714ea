/*
 * Registers itself with each listed ColliderListener at Start. When a listener calls CheckTrigger,
 * the actions run only if the reported proximity type equals this trigger's configured one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerCollision : Trigger
    {
        public List<ColliderListener> Listeners;
        public ProximityType proximityType;

        void Start()
        {
            foreach (var listener in Listeners)
            {
                listener.Triggers.Add(this);
            }
        }

        public void CheckTrigger(GameObject go, ProximityType proxType)
        {
            if (proxType != proximityType)
                return;
            TriggerActions();
        }
    }
}
