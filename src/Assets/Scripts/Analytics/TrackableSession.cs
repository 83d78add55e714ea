/*
 * Measures one named session between Start and End and sends start and end events, with the
 * duration in seconds at the end. Start is ignored while the session runs, and End is ignored
 * while it does not. With trackNth, a per-user counter in PlayerPrefs numbers the sessions.
 */
using System;
using UnityEngine;

namespace Tracking
{
    public class TrackableSession
    {
        public bool HasStarted
        {
            get { return started; }
        }

        private readonly string id;

        private bool started;
        /// <summary>
        /// The index of a counted session. The value -1 marks an uncounted session and selects the
        /// event shape in End.
        /// </summary>
        private int nth;
        private DateTime startTime;

        public TrackableSession(string id)
        {
            this.id = id;
            started = false;
        }

        public void Start(string userId, DateTime time, bool trackNth = false)
        {
            if (started)
            {
                return;
            }

            started = true;
            if (trackNth)
            {
                var key = GetPrefKey(userId);
                // The stored value defaults to -1, so the first counted session is 0, the next is
                // 1, and so on.
                nth = PlayerPrefs.GetInt(key, -1) + 1;
                Log.TrackEvent("SessionStart" + id, new Plist {{"nth", nth}});
                Log.TrackGA("SessionStart:" + id + ':' + nth);
                PlayerPrefs.SetInt(key, nth);
            }
            else
            {
                nth = -1;
                Log.TrackEvent("SessionStart" + id);
                Log.TrackGA("SessionStart:" + id);
            }

            startTime = time;
        }

        public void End(DateTime time)
        {
            if (!started)
            {
                return;
            }

            started = false;
            // Example: a session started at 10:00:00 and ended at 10:02:30 gives 150.
            var duration = (float) (time - startTime).TotalSeconds;
            if (nth != -1)
            {
                Log.TrackEvent("SessionEnd" + id, new Plist
                {
                    {"nth", nth},
                    {"duration", duration}
                });
                Log.TrackGA("SessionEnd:" + id + ':' + nth, duration);
            }
            else
            {
                Log.TrackEvent("SessionEnd" + id, new Plist {{"duration", duration}});
                Log.TrackGA("SessionEnd:" + id, duration);
            }
        }

        private string GetPrefKey(string userId)
        {
            return "Tracking.TrackableSession. " + userId + '.' + id;
        }
    }
}
