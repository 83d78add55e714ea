/*
 * Holds one analytics event: the id gets a "Client." prefix and a null or empty id throws, Log
 * keeps the text for the local log, and Fire sends the event through SegmentAnalyticsManager with
 * the caller's identity.
 */
using System;

namespace Tracking
{
    public class TrackableEvent
    {
        private readonly string id;
        private readonly Plist properties;
        public readonly string Log;

        public TrackableEvent(string id, Plist properties, string message)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");

            this.id = "Client." + id;
            this.properties = properties;
            Log = message;
        }

        public void Fire(string userId, bool isAnonymous)
        {
            SegmentAnalyticsManager.Track(userId, id, properties, isAnonymous);
        }
    }
}
