/*
 * Wraps the Segment analytics client in static methods. The static constructor runs on first use:
 * it initialises the client with synchronous sending, hands it the TrackingManager instance as its
 * MonoBehaviour, and routes failures to HandleFail. Identify, Track and Alias forward to the
 * client, and Track also turns anonymous calls into an anonymous-id option.
 */
using System.Collections.Generic;
using System.Reflection;
using Segment;
using Segment.Model;
using UnityEngine;

namespace Tracking
{
    public static class SegmentAnalyticsManager
    {
        private const string SEGMENT_WRITE_KEY = "YOUR_SEGMENT_WRITE_KEY";

        static SegmentAnalyticsManager()
        {
            var config = new Segment.Config().SetAsync(false);

            Segment.Analytics.Initialize(SEGMENT_WRITE_KEY,config);
            Segment.Analytics.MonoBehaviour = TrackingManager.Instance;
            Segment.Analytics.Client.Failed += HandleFail;
        }

        private static void HandleSuccess(BaseAction action)
        {
            Debug.Log("[SEGMENT_ANALYTICS_MANAGER] Success - " + action.UserId + ":" + action.Type);
        }

        /// <summary>
        /// For failed Track actions, this reads the non-public EventName and Properties through
        /// reflection and writes one indented line per property. Other action types produce an
        /// empty body. The text and the original exception are logged together as one exception.
        /// </summary>
        private static void HandleFail(BaseAction action, System.Exception e)
        {
            var log = "";
            if (action is Track track)
            {
                var eventPropertyName = track.GetType().GetProperty("EventName", BindingFlags.NonPublic | BindingFlags.Instance);
                var eventName = eventPropertyName.GetValue(track, null) as string;
                log += "EventName: " + eventName + System.Environment.NewLine;

                var propertiesPropertyName = track.GetType().GetProperty("Properties", BindingFlags.NonPublic | BindingFlags.Instance);
                var properties = propertiesPropertyName.GetValue(track, null) as Properties;
                if (properties != null)
                {
                    foreach (var item in properties)
                    {
                        log += "    " + item.Key + ": " + item.Value + System.Environment.NewLine;
                    }
                }
            }

            Debug.LogException(new System.Exception("[SEGMENT_ANALYTICS_MANAGER] Fail - " + log, e));
        }

        /// <summary>
        /// Each argument is appended as key=value, and the level picks the Unity log call. Levels
        /// not listed produce no output.
        /// </summary>
        private static void HandleLog(Segment.Logger.Level level, string message, Dict args)
        {
            var log = "[SEGMENT_ANALYTICS_MANAGER] Log - " + message;
            if (args != null)
            {
                foreach (var item in args)
                {
                    log += " " + item.Key + "=" + item.Value;
                }
            }

            switch (level)
            {
                case Segment.Logger.Level.DEBUG:
                case Segment.Logger.Level.INFO:
                    Debug.Log(log);
                    break;

                case Segment.Logger.Level.ERROR:
                    Debug.LogError(log);
                    break;

                case Segment.Logger.Level.WARN:
                    Debug.LogWarning(log);
                    break;
            }
        }

        /// <summary>
        /// The user id is also sent as the name trait.
        /// </summary>
        public static void Identify(string userId)
        {
            var traits = new Traits();
            traits.Add("name", userId);
            Segment.Analytics.Client.Identify(userId, traits);
        }

        /// <summary>
        /// Properties are copied into the client's Properties type. For anonymous calls the id
        /// moves into the anonymous-id option and a null user id is passed on: Track("abc", e,
        /// null, true) sends user id null with anonymous id abc.
        /// </summary>
        public static void Track(string userId, string eventId, Dictionary<string, object> properties = null, bool isAnonymous = false)
        {
            var props = new Properties();
            if (properties != null)
            {
                foreach (var item in properties)
                {
                    props.Add(item.Key, item.Value);
                }
            }
            Options options = null;
            if (isAnonymous)
            {
                options = new Options().SetAnonymousId(userId);
                userId = null;
            }

            Segment.Analytics.Client.Track(userId, eventId, props, options);
        }

        public static void Alias(string anonymousId, string userId)
        {
            Segment.Analytics.Client.Alias(anonymousId, userId);
        }
    }
}
