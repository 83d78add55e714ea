// Stand-in for SmartFox 2X's core types (Sfs2X.Core, Sfs2X.Logging, Sfs2X.Util): events and their names, the logger, connection config, password hashing.
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public string Type { get; }
        public IDictionary Params { get; }
        public object Target { get; internal set; }

        public BaseEvent(string type, IDictionary args = null) { Type = type; Params = args ?? new Hashtable(); }
        public override string ToString() => Type + " " + string.Join(", ", Params.Keys.Cast<object>().Select(k => k + "=" + Params[k]));
    }

    public class SFSEvent : BaseEvent
    {
        public const string CONNECTION = "connection";
        public const string CONNECTION_LOST = "connectionLost";
        public const string LOGIN = "login";
        public const string LOGIN_ERROR = "loginError";
        public const string LOGOUT = "logout";
        public const string ROOM_ADD = "roomAdd";
        public const string ROOM_REMOVE = "roomRemove";
        public const string ROOM_CREATION_ERROR = "roomCreationError";
        public const string ROOM_JOIN = "roomJoin";
        public const string ROOM_JOIN_ERROR = "roomJoinError";
        public const string USER_ENTER_ROOM = "userEnterRoom";
        public const string USER_EXIT_ROOM = "userExitRoom";
        public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";
        public const string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";
        public const string PUBLIC_MESSAGE = "publicMessage";
        public const string OBJECT_MESSAGE = "objectMessage";
        public const string EXTENSION_RESPONSE = "extensionResponse";

        public SFSEvent(string type, IDictionary args = null) : base(type, args) { }
    }
}

namespace Sfs2X.Logging
{
    public enum LogLevel { DEBUG = 100, INFO = 200, WARN = 300, ERROR = 400 }

    /// <summary>
    /// This logger only stores its level: it prints nothing and raises no log events, unlike the
    /// SmartFox client's Logger, which can trace to the console and dispatch log events to
    /// listeners.
    /// </summary>
    public class Logger
    {
        public LogLevel LoggingLevel { get; set; } = LogLevel.INFO;
    }
}

namespace Sfs2X.Util
{
    public class ConfigData
    {
        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 9933;
        public string Zone { get; set; }
    }

    public static class PasswordUtil
    {
        public static string MD5Password(string pass)
        {
            var sb = new StringBuilder();
            foreach (var b in MD5.HashData(Encoding.UTF8.GetBytes(pass ?? ""))) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
