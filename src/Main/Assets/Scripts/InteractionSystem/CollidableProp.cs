/*
 * Runs the collider triggers of a prop's current state when the object named "LocalPlayer" enters,
 * leaves or stays inside this object's collider, depending on the chosen proximity type. Start
 * finds the prop among the parents if none is assigned, and makes the collider a trigger so Unity
 * sends trigger callbacks instead of physical collisions. Each callback checks the name, then the
 * type, then calls TriggerActions.
 */
using Map;
using InteractionSystem.Triggers;
using UnityEngine;

namespace InteractionSystem
{
    public class CollidableProp : MonoBehaviour
    {
        public enum ProximityType
        {
            Enter,
            Exit,
            Stay
        }

        public Prop targetProp;
        /// <summary>
        /// Only the matching callback acts; with Stay, the actions run again on every physics step
        /// the player stays inside.
        /// </summary>
        public ProximityType proximityType;

        void Start()
        {
            if (!targetProp)
                targetProp = NGUITools.FindInParents<Prop>(gameObject);
            GetComponent<Collider>().isTrigger = true;
        }

        void OnTriggerEnter(Collider other)
        {
            if (!other.gameObject.name.Equals("LocalPlayer"))
                return;

            if (proximityType != ProximityType.Enter)
                return;

            TriggerActions(other.gameObject);
        }

        void OnTriggerExit(Collider other)
        {
            if (!other.gameObject.name.Equals("LocalPlayer"))
                return;

            if (proximityType != ProximityType.Exit)
                return;

            TriggerActions(other.gameObject);
        }

        void OnTriggerStay(Collider other)
        {
            if (!other.gameObject.name.Equals("LocalPlayer"))
                return;

            if (proximityType != ProximityType.Stay)
                return;

            TriggerActions(other.gameObject);
        }

        void TriggerActions(GameObject otherGameObject)
        {
            // Only triggers of type TriggerCollider in the current state are fired; other trigger
            // kinds in that state are left alone.
            foreach (var trigger in targetProp.stateMachine.CurrentState.Triggers)
            {
                if (trigger is TriggerCollider)
                    trigger.TriggerActions();
            }
        }
    }
}
