// Stand-in for Segment's analytics library (Segment, Segment.Model): the client records every action it is
// given in Sent and sends nothing anywhere.
using System;
using System.Collections.Generic;
using Segment.Model;

namespace Segment
{
    public class Config
    {
        public bool Async { get; private set; } = true;
        public Config SetAsync(bool async) { Async = async; return this; }
    }

    public static class Analytics
    {
        public static Client Client { get; private set; }
        public static UnityEngine.MonoBehaviour MonoBehaviour { get; set; }

        public static void Initialize(string writeKey, Config config) => Client = new Client(writeKey, config ?? new Config());
    }

    public delegate void FailedHandler(BaseAction action, Exception e);

    public class Client
    {
        public string WriteKey { get; }
        public Config Config { get; }
        public readonly List<BaseAction> Sent = new List<BaseAction>();

        // Never raised: nothing is sent, so nothing fails.
        public event FailedHandler Failed;

        public Client(string writeKey, Config config)
        {
            WriteKey = writeKey;
            Config = config;
            UnityEngine.EngineStandIn.Resetting += Sent.Clear;
        }

        /// <summary>
        /// Actions are stored without the library's checks: an empty userId with no anonymous id,
        /// an empty event name or an empty previousId is recorded here rather than rejected with an
        /// InvalidOperationException.
        /// </summary>
        public void Identify(string userId, Traits traits, Options options = null) => Sent.Add(new Identify(userId, traits, options));
        public void Track(string userId, string eventName, Properties properties = null, Options options = null)
            => Sent.Add(new Track(userId, eventName, properties, options));
        public void Alias(string previousId, string userId) => Sent.Add(new Alias(previousId, userId));
    }

    /// <summary>
    /// Only the level enum is kept: unlike the library's Logger, there is no Handlers event to
    /// subscribe to, and nothing here logs.
    /// </summary>
    public static class Logger
    {
        public enum Level { DEBUG, INFO, WARN, ERROR }
    }
}

namespace Segment.Model
{
    public class Dict : Dictionary<string, object> { }
    public class Properties : Dict { }
    public class Traits : Dict { }

    public class Options
    {
        public string AnonymousId { get; private set; }
        public Options SetAnonymousId(string anonymousId) { AnonymousId = anonymousId; return this; }
    }

    public abstract class BaseAction
    {
        public string Type { get; }
        public string UserId { get; }
        public Options Options { get; }

        protected BaseAction(string type, string userId, Options options) { Type = type; UserId = userId; Options = options ?? new Options(); }
    }

    public class Identify : BaseAction
    {
        public Traits Traits { get; }
        public Identify(string userId, Traits traits, Options options) : base("identify", userId, options) { Traits = traits ?? new Traits(); }
    }

    public class Track : BaseAction
    {
        // Non-public, as the callers read them by reflection.
        internal string EventName { get; }
        internal Properties Properties { get; }

        public Track(string userId, string eventName, Properties properties, Options options) : base("track", userId, options)
        {
            EventName = eventName;
            Properties = properties ?? new Properties();
        }

        public override string ToString() => "track " + UserId + " " + EventName;
    }

    public class Alias : BaseAction
    {
        public string PreviousId { get; }
        public Alias(string previousId, string userId) : base("alias", userId, null) { PreviousId = previousId; }
    }
}
