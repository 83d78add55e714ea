/*
 * A Trigger that only carries a TimePassed value and adds no behaviour itself.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerTimeElapsed : Trigger
    {
        public float TimePassed = 10f;

    }
}
