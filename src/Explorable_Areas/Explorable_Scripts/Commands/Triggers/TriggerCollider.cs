/*
 * A Trigger subtype that adds no behaviour of its own beyond the base class.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerCollider : Trigger
    {

    }
}
