/*
 * Fires the actions when a collider enters, leaves or stays inside this one, depending on
 * proximityType. Start makes the required collider a trigger volume so these callbacks are
 * delivered.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    [RequireComponent(typeof(Collider))]
    public class TriggerProximity : Trigger
    {
        public enum ProximityType
        {
            Enter,
            Exit,
            Stay
        }

        public ProximityType proximityType;

        void Start()
        {
            GetComponent<Collider>().isTrigger = true;
        }

        void OnTriggerEnter(Collider other)
        {
            if (proximityType != ProximityType.Enter)
                return;
            TriggerActions();
        }

        void OnTriggerExit(Collider other)
        {
            if (proximityType != ProximityType.Exit)
                return;
            TriggerActions();
        }

        void OnTriggerStay(Collider other)
        {
            // Stay is reported on every physics step, so the actions repeat for as long as
            // something remains inside.
            if (proximityType != ProximityType.Stay)
                return;
            TriggerActions();
        }
    }
}
