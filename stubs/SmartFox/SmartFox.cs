// Stand-in for SmartFox 2X's client (Sfs2X.SmartFox): connects in process to GameServerStandIn, keeps the user/room model, queues events for ProcessEvents.
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Managers;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
    public class SmartFox
    {
        readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
        readonly Queue<Action> inbox = new Queue<Action>();
        internal int Session; // server-side session number; 0 = not connected

        public SmartFox() { }
        /// <summary>
        /// The debug flag is ignored here and the log level stays at INFO; the SmartFox client uses
        /// this flag to turn on its debug output.
        /// </summary>
        public SmartFox(bool debug) { }

        public bool ThreadSafeMode { get; set; } = true;
        public Sfs2X.Logging.Logger Log { get; } = new Sfs2X.Logging.Logger();
        public ConfigData Config { get; private set; }
        public bool IsConnected { get; internal set; }
        public bool IsConnecting { get; internal set; }
        public bool IsJoining { get; internal set; }
        public string CurrentZone { get; internal set; }
        public User MySelf { get; internal set; }
        public Room LastJoinedRoom { get; internal set; }
        public SFSUserManager UserManager { get; } = new SFSUserManager();
        public SFSRoomManager RoomManager { get; } = new SFSRoomManager();
        public List<Room> RoomList => RoomManager.GetRoomList();
        public List<Room> JoinedRooms => RoomManager.GetJoinedRooms();

        public void Connect(ConfigData cfg) { Config = cfg; Connect(cfg.Host, cfg.Port); }
        public void Connect() => Connect(Config ?? new ConfigData());

        public void Connect(string host, int port)
        {
            if (IsConnected || IsConnecting) return;
            if (Config == null) Config = new ConfigData { Host = host, Port = port };
            IsConnecting = true;
            GameServerStandIn.Connect(this);
        }

        public void Disconnect()
        {
            if (!IsConnected && !IsConnecting) return;
            GameServerStandIn.Disconnect(this, "manual");
        }

        public void Send(IRequest request)
        {
            if (!IsConnected) { UnityEngine.Debug.LogWarning("[SFS] Not connected: can't send " + request.GetType().Name); return; }
            GameServerStandIn.Receive(this, request);
        }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            listeners.TryGetValue(eventType, out var d);
            listeners[eventType] = d + listener;
        }

        public void RemoveEventListener(string eventType, EventListenerDelegate listener)
        {
            if (listeners.TryGetValue(eventType, out var d)) listeners[eventType] = d - listener;
        }

        public void RemoveAllEventListeners() => listeners.Clear();

        public void ProcessEvents()
        {
            for (int n = 0; inbox.Count > 0 && n < 100000; n++) inbox.Dequeue()();
        }

        // Called by the server stand-in: the action updates the model and dispatches, now or at the next ProcessEvents.
        internal void Post(Action arrival)
        {
            if (ThreadSafeMode) inbox.Enqueue(arrival); else arrival();
        }

        internal void ClearInbox() => inbox.Clear();

        internal void Dispatch(string type, params object[] keyValues)
        {
            var args = new System.Collections.Hashtable();
            for (int i = 0; i < keyValues.Length; i += 2) args[keyValues[i]] = keyValues[i + 1];
            var evt = new SFSEvent(type, args) { Target = this };
            if (!listeners.TryGetValue(type, out var d) || d == null) return;
            foreach (EventListenerDelegate l in d.GetInvocationList())
            {
                try { l(evt); }
                catch (Exception e) { UnityEngine.Debug.LogError("[SFS] Error in " + type + " listener " + l.Method.DeclaringType?.Name + "." + l.Method.Name + ": " + e); }
            }
        }

        internal void ResetModel()
        {
            CurrentZone = null; MySelf = null; LastJoinedRoom = null; IsJoining = false;
            UserManager.Users.Clear(); RoomManager.Rooms.Clear();
        }
    }
}
