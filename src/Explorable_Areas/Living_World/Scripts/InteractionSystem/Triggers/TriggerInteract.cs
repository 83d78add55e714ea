/*
 * A Trigger whose per-frame Update is empty, so it adds no behaviour of its own.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerInteract : Trigger
    {
        void Update()
        {

        }

    }

}
