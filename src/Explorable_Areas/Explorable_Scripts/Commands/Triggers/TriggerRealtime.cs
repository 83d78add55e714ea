/*
 * Fires the actions on a randomised schedule between minTriggerInterval and maxTriggerInterval
 * seconds. The target moment is kept as a game-clock DateTime and may be stored on the parent
 * Prop, so it survives reinitialisation. It is converted into a RealTime.time deadline that Update
 * polls once the base class marks the trigger ready. OnInitialise resumes a saved schedule,
 * OnTransitionIn starts a fresh one, and OnTransitionOut discards the saved one.
 */
using UnityEngine;

using System;

namespace InteractionSystem.Triggers
{
    public class TriggerRealtime : Trigger
    {
        [SerializeField]
        protected float minTriggerInterval;
        [SerializeField]
        protected float maxTriggerInterval;

        /// <summary>
        /// Realtime deadline. Nothing here moves it after firing, so it stays passed until
        /// StartTimer or OnInitialise sets a new one.
        /// </summary>
        float triggerTime;

        /// <summary>
        /// Reads and writes go through the parent Prop; with no Prop, reads return null and writes
        /// are dropped.
        /// </summary>
        RealtimeTriggerUserData SavedUserData
        {
            get
            {
                if (Prop == null)
                    return null;
                return Prop.RealtimeTriggerData;
            }
            set
            {
                if (Prop == null)
                    return;
                Prop.RealtimeTriggerData = value;
            }
        }

        void Update()
        {
            if (!IsReady)
                return;

            if (RealTime.time < triggerTime)
                return;

            TriggerActions();
        }

        public override void OnInitialise()
        {
            base.OnInitialise();

            DateTime nextTriggerTime;

            // With no saved schedule the target is now, so the trigger is due on its first ready
            // frame.
            if (SavedUserData == null)
                nextTriggerTime = GameCore.Instance.CurrentTime;
            else
                nextTriggerTime = SavedUserData.ScheduledTime;

            StartWaitingUntilTime(nextTriggerTime);

            // Flags a schedule that is already due at initialisation.
            if (nextTriggerTime <= GameCore.Instance.CurrentTime)
                TriggeredDuringInitialisation = true;
            else
                TriggeredDuringInitialisation = false;
        }

        public override void OnTransitionIn()
        {
            base.OnTransitionIn();
            StartTimer(minTriggerInterval, maxTriggerInterval, true);
        }

        public override void OnTransitionOut()
        {
            base.OnTransitionOut();
            SavedUserData = null;
        }

        DateTime GenerateTriggerTime()
        {
            float seconds = UnityEngine.Random.Range(minTriggerInterval, maxTriggerInterval);
            return GameCore.Instance.CurrentTime.AddSeconds(seconds);
        }

        void StartWaitingUntilTime(DateTime time)
        {
            // Converts a game-clock target to the realtime clock. A target 30 s after CurrentTime
            // gives RealTime.time + 30, and a past target gives a deadline already reached.
            triggerTime = RealTime.time + (float)(time - GameCore.Instance.CurrentTime).TotalSeconds;
        }

        /// <summary>
        /// Start a new wait timer.
        /// </summary>
        public void StartTimer(float min, float max, bool userSave)
        {
            minTriggerInterval = min;
            maxTriggerInterval = max;

            DateTime time = GenerateTriggerTime();
            // Passing true stores the new schedule on the Prop; passing false clears any stored
            // one.
            if (userSave)
            {
                SavedUserData = new RealtimeTriggerUserData(time);
            }
            else
            {
                SavedUserData = null;
            }

            StartWaitingUntilTime(time);
        }
    }
}
