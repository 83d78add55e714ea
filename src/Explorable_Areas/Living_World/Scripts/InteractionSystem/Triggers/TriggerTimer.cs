/*
 * Fires the actions every TimeToTrigger seconds of scaled game time.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerTimer : Trigger
    {
        public float TimeToTrigger = 10f;
        private float currentTimer = 0f;

        /// <summary>
        /// Update is called once per frame
        /// </summary>
        void Update()
        {
            currentTimer += Time.deltaTime;
            if (currentTimer < TimeToTrigger)
                return;
            TriggerActions();
            // Reset to zero rather than reduced, so any overshoot is dropped: with 10 s and a
            // frame reaching 10.04, the next firing comes 10 s after that frame.
            currentTimer = 0f;
        }
    }
}
