/*
 * Accumulates time across pauses and app runs by persisting the running total per user and id in
 * PlayerPrefs. Start reloads the stored total. Pause adds the elapsed span and saves it, and the
 * timer stays started. End adds the last span, returns the total and resets the stored value to 0.
 */
using System;
using UnityEngine;

namespace Tracking
{
    public class TrackableTimer
    {
        private readonly string id;
        private string userId;

        private bool started;
        private float duration;
        private DateTime startTime;

        public TrackableTimer(string id)
        {
            this.id = id;
        }

        public void Start(string userId, DateTime time)
        {
            if (started) return;

            this.userId = userId;
            duration = PlayerPrefs.GetFloat(GetPrefKey(), 0f);
            started = true;
            startTime = time;
        }

        public void Pause(DateTime time)
        {
            if (!started) return;
            AddDuration(time);
        }

        /// <summary>
        /// Returns -1 when not started. Example: with 30 stored, Start at t=0 and Pause at t=10
        /// give 40, then End at t=15 returns 45 and stores 0.
        /// </summary>
        public float End(DateTime time)
        {
            if (!started) return -1f;
            AddDuration(time);
            var result = duration;
            Reset();
            return result;
        }

        private void AddDuration(DateTime time)
        {
            duration += (float) (time - startTime).TotalSeconds;
            startTime = time;
            PlayerPrefs.SetFloat(GetPrefKey(), duration);
        }

        private void Reset()
        {
            started = false;
            duration = 0f;
            PlayerPrefs.SetFloat(GetPrefKey(), duration);
        }

        private string GetPrefKey()
        {
            return "Tracking.TrackableTimer. " + userId + '.' + id;
        }
    }
}
