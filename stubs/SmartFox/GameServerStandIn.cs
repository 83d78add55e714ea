// Stand-in for the game's server (not rebuilt): the in-process peer of the SmartFox client and the web handler WWW calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

public static class GameServerStandIn
{
    public const string Lobby = "Aetherlight";

    sealed class Peer
    {
        public SFSUser User; public SmartFox Client; public string Zone;
        public readonly List<SFSRoom> Rooms = new List<SFSRoom>();
    }

    static readonly HashSet<SmartFox> connected = new HashSet<SmartFox>();
    static readonly List<Peer> peers = new List<Peer>();
    static readonly List<SFSRoom> rooms = new List<SFSRoom>();
    static readonly HashSet<SFSRoom> createdRooms = new HashSet<SFSRoom>();
    static readonly Dictionary<string, Func<ISFSObject, User, ISFSObject>> extensionHandlers = new Dictionary<string, Func<ISFSObject, User, ISFSObject>>();
    static readonly List<(string part, Func<string, string, byte[], (int status, string text)> handler)> webHandlers = new List<(string, Func<string, string, byte[], (int, string)>)>();
    static readonly Dictionary<string, string> refusedLogins = new Dictionary<string, string>();
    static Dictionary<string, string> responseFiles;
    static string responseFilesRoot;
    static int nextUserId, nextRoomId, nextTransaction;

    // Every extension request the server received, in order (the params are the server's copy).
    public static readonly List<(string Cmd, ISFSObject Params, string User)> ExtensionRequests = new List<(string, ISFSObject, string)>();
    // User variables the server sets on every login (sent as a USER_VARIABLES_UPDATE right after LOGIN).
    public static readonly Dictionary<string, object> LoginVariables = new Dictionary<string, object>();
    // The data the LOGIN event carries (e.g. the account's characters), as a test or the example sets it.
    public static ISFSObject LoginData = new SFSObject();
    // Payments, membership purchases, access keys and code redemptions are refused unless a test sets this.
    public static bool PaymentsAccepted;

    static GameServerStandIn()
    {
        UnityEngine.EngineStandIn.Resetting += Reset;
        Reset();
    }

    public static void Reset()
    {
        foreach (var c in connected.ToList()) { c.ClearInbox(); c.IsConnected = c.IsConnecting = false; c.ResetModel(); }
        connected.Clear(); peers.Clear(); rooms.Clear(); createdRooms.Clear();
        extensionHandlers.Clear(); webHandlers.Clear(); refusedLogins.Clear(); ExtensionRequests.Clear();
        nextUserId = nextRoomId = nextTransaction = 0;
        PaymentsAccepted = false;
        LoginData = new SFSObject();
        LoginVariables.Clear();
        LoginVariables["permission"] = "";
        LoginVariables["membership"] = false;
        AddRoom(Lobby);
        if (ResponseFile("_rooms") is string roomsFile)
            foreach (var kv in SFSObject.NewFromJsonData(File.ReadAllText(roomsFile)).Entries)
                if (GetRoom(kv.Key) == null) AddRoom(kv.Key, (kv.Value as SFSObject)?.Entries.ToDictionary(e => e.Key, e => e.Value));
    }

    // ---------------- API for tests and the example ----------------

    public static void OnExtension(string cmd, Func<ISFSObject, User, ISFSObject> handler)
    {
        if (handler == null) extensionHandlers.Remove(cmd); else extensionHandlers[cmd] = handler;
    }

    public static void OnWeb(string urlPart, Func<string, string, byte[], (int status, string text)> handler)
    {
        webHandlers.RemoveAll(h => h.part == urlPart);
        if (handler != null) webHandlers.Add((urlPart, handler));
    }

    public static int HandleWeb(string method, string url, byte[] body, out byte[] response)
    {
        for (int i = webHandlers.Count - 1; i >= 0; i--)
            if (url != null && url.Contains(webHandlers[i].part))
            {
                var (status, text) = webHandlers[i].handler(method, url, body);
                response = Encoding.UTF8.GetBytes(text ?? "");
                return status;
            }
        response = Encoding.UTF8.GetBytes("Not Found");
        return 404;
    }

    public static void RefuseLogin(string name, string message = null) => refusedLogins[name] = message ?? "Login refused for user " + name;

    public static User GetUser(string name) => peers.FirstOrDefault(p => p.User.Name == name)?.User;
    public static Room GetRoom(string name) => rooms.FirstOrDefault(r => r.Name == name);

    public static Room AddRoom(string name, IDictionary<string, object> vars = null, bool isGame = false, int maxUsers = 100)
    {
        if (GetRoom(name) != null) throw new ArgumentException("Room already exists: " + name);
        var room = new SFSRoom(++nextRoomId, name) { IsGame = isGame, MaxUsers = maxUsers };
        foreach (var kv in vars ?? new Dictionary<string, object>()) room.Vars.Set(new SFSRoomVariable(kv.Key, kv.Value));
        rooms.Add(room);
        var snap = SnapRoom(room, false);
        foreach (var p in peers) To(p, c => c.Dispatch(SFSEvent.ROOM_ADD, "room", MirrorRoom(c, snap, false)));
        return room;
    }

    // A simulated other player (no client) that joins the room with these user variables.
    public static User AddUser(string name, string room, IDictionary<string, object> vars = null)
    {
        var r = (SFSRoom)GetRoom(room) ?? throw new ArgumentException("No such room: " + room);
        var p = new Peer { User = new SFSUser(++nextUserId, name), Zone = Lobby };
        foreach (var kv in vars ?? new Dictionary<string, object>()) p.User.Vars.Set(new SFSUserVariable(kv.Key, kv.Value));
        peers.Add(p);
        Join(p, r, null, -1);
        return p.User;
    }

    public static void RemoveUser(string name)
    {
        var p = peers.FirstOrDefault(x => x.User.Name == name);
        if (p == null) return;
        if (p.Client != null) { DropConnection(name); return; }
        LeaveAll(p);
        peers.Remove(p);
    }

    // The server closes this user's connection (the client gets CONNECTION_LOST).
    public static void DropConnection(string userName, string reason = "unknown")
    {
        var p = peers.FirstOrDefault(x => x.User.Name == userName);
        if (p?.Client != null) Disconnect(p.Client, reason);
    }

    public static void SetUserVariables(string userName, IDictionary<string, object> vars) =>
        SetUserVars(PeerOf(userName), vars.Select(kv => (UserVariable)new SFSUserVariable(kv.Key, kv.Value)).ToList());

    public static void SetRoomVariables(string room, IDictionary<string, object> vars) =>
        SetRoomVars((SFSRoom)GetRoom(room) ?? throw new ArgumentException("No such room: " + room), vars.Select(kv => (RoomVariable)new SFSRoomVariable(kv.Key, kv.Value)).ToList());

    // A public message from this (simulated) user to its last joined room, or to the named room.
    public static void Say(string userName, string message, string room = null)
    {
        var p = PeerOf(userName);
        PublicMessage(p, room == null ? p.Rooms.LastOrDefault() : (SFSRoom)GetRoom(room), message, null);
    }


    // Pushes an extension response to one user, or to every logged-in user when userName is null.
    public static void SendExtension(string cmd, ISFSObject prms, string userName = null)
    {
        foreach (var p in peers.Where(p => userName == null || p.User.Name == userName).ToList()) SendExtension(p, cmd, prms);
    }

    // ---------------- the connection (called by SmartFox) ----------------

    internal static void Connect(SmartFox c)
    {
        connected.Add(c);
        c.Post(() => { c.IsConnecting = false; c.IsConnected = true; c.Dispatch(SFSEvent.CONNECTION, "success", true); });
    }

    internal static void Disconnect(SmartFox c, string reason)
    {
        var p = peers.FirstOrDefault(x => x.Client == c);
        if (p != null) { p.Client = null; LeaveAll(p); peers.Remove(p); }
        connected.Remove(c);
        c.ClearInbox();
        c.IsConnected = c.IsConnecting = false;
        c.ResetModel();
        c.Post(() => c.Dispatch(SFSEvent.CONNECTION_LOST, "reason", reason));
    }

    internal static void Receive(SmartFox c, IRequest request)
    {
        if (!connected.Contains(c)) return;
        var p = peers.FirstOrDefault(x => x.Client == c);
        if (request is LoginRequest login) { Login(c, p, login); return; }
        if (p == null) { UnityEngine.Debug.LogWarning("[GameServerStandIn] " + request.GetType().Name + " before login is ignored"); return; }
        switch (request)
        {
            case LogoutRequest _:
                p.Client = null; LeaveAll(p); peers.Remove(p);
                c.Post(() => { c.ResetModel(); c.Dispatch(SFSEvent.LOGOUT, "zoneName", p.Zone); });
                break;
            case JoinRoomRequest j:
                c.IsJoining = true;
                Join(p, j.Id is int id ? rooms.FirstOrDefault(r => r.Id == id) : (SFSRoom)GetRoom(j.Id as string), j.Pass, j.RoomIdToLeave, j.Id);
                break;
            case LeaveRoomRequest l:
                var toLeave = l.Room == null ? p.Rooms.LastOrDefault() : ServerRoom(l.Room);
                if (toLeave != null && p.Rooms.Contains(toLeave)) Leave(p, toLeave);
                break;
            case CreateRoomRequest cr: CreateRoom(p, cr); break;
            case ExtensionRequest e: Extension(p, e); break;
            case PublicMessageRequest m: PublicMessage(p, m.Room == null ? p.Rooms.LastOrDefault() : ServerRoom(m.Room), m.Message, m.Params); break;
            case ObjectMessageRequest o: ObjectMessage(p, o.Room == null ? p.Rooms.LastOrDefault() : ServerRoom(o.Room), o.Object, o.Recipients); break;
            case SetUserVariablesRequest uv: SetUserVars(p, uv.Variables); break;
            case SetRoomVariablesRequest rv:
                var room = rv.Room == null ? p.Rooms.LastOrDefault() : ServerRoom(rv.Room);
                // Any user who has joined the room may set any room variable, including one marked
                // IsPrivate. On a SmartFox server, only the user who created a private room
                // variable may change or delete it.
                if (room != null && p.Rooms.Contains(room)) SetRoomVars(room, rv.Variables.ToList());
                else UnityEngine.Debug.LogWarning("[GameServerStandIn] SetRoomVariables for a room the user has not joined");
                break;
            default: UnityEngine.Debug.LogWarning("[GameServerStandIn] Unhandled request " + request.GetType().Name); break;
        }
    }

    // ---------------- the server's work ----------------

    static void Login(SmartFox c, Peer existing, LoginRequest r)
    {
        string zone = r.ZoneName ?? c.Config?.Zone ?? Lobby;
        string name = string.IsNullOrEmpty(r.UserName) ? "Guest#" + (nextUserId + 1) : r.UserName;
        string error = existing != null ? "You are already logged in" :
            zone == Lobby && refusedLogins.TryGetValue(name, out var refused) ? refused :
            peers.Any(x => x.User.Name == name && x.Zone == zone) ? "User " + name + " is already logged in" : null;
        if (error != null) { c.Post(() => c.Dispatch(SFSEvent.LOGIN_ERROR, "errorMessage", error, "errorCode", (short)(existing != null ? 1 : 2))); return; }

        var p = new Peer { User = new SFSUser(++nextUserId, name), Client = c, Zone = zone };
        peers.Add(p);
        var me = SnapUser(p.User);
        var data = ((SFSObject)LoginData).Clone();
        var roomList = rooms.Select(x => SnapRoom(x, false)).ToList();
        c.Post(() =>
        {
            c.ResetModel();
            c.CurrentZone = zone;
            c.MySelf = Mirror(c, me, true);
            foreach (var x in roomList) MirrorRoom(c, x, false);
            c.Dispatch(SFSEvent.LOGIN, "user", c.MySelf, "zone", zone, "data", data);
        });
        var vars = new Dictionary<string, object>(LoginVariables);
        if (!vars.ContainsKey("session")) vars["session"] = "standin-session-" + p.User.Id;
        SetUserVars(p, vars.Select(kv => (UserVariable)new SFSUserVariable(kv.Key, kv.Value)).ToList());
    }

    static void Join(Peer p, SFSRoom room, string pass, int? roomIdToLeave, object asked = null)
    {
        string error = room == null ? "The requested room does not exist: " + asked :
            p.Rooms.Contains(room) ? "You are already in room " + room.Name :
            !string.IsNullOrEmpty(room.Password) && room.Password != pass ? "Wrong password for room " + room.Name :
            room.Users.Count >= room.MaxUsers ? "Room " + room.Name + " is full" : null;
        if (error != null)
        {
            To(p, c => { c.IsJoining = false; c.Dispatch(SFSEvent.ROOM_JOIN_ERROR, "errorMessage", error, "errorCode", (short)(room == null ? 19 : 20)); });
            return;
        }
        var previous = p.Rooms.LastOrDefault();
        var userSnap = SnapUser(p.User);
        foreach (var other in PeersIn(room)) { var rs = SnapRoom(room, false); To(other, c => c.Dispatch(SFSEvent.USER_ENTER_ROOM, "user", AddToRoom(c, rs, userSnap), "room", MirrorRoom(c, rs, false))); }
        room.Users.Add(p.User);
        p.Rooms.Add(room);
        var snap = SnapRoom(room, true);
        To(p, c =>
        {
            var cr = MirrorRoom(c, snap, true);
            cr.IsJoined = true;
            c.LastJoinedRoom = cr;
            c.IsJoining = false;
            c.Dispatch(SFSEvent.ROOM_JOIN, "room", cr);
        });
        var leave = roomIdToLeave == null ? previous : roomIdToLeave < 0 ? null : p.Rooms.FirstOrDefault(r => r.Id == roomIdToLeave);
        if (leave != null && leave != room) Leave(p, leave);
    }

    static void Leave(Peer p, SFSRoom room)
    {
        var userSnap = SnapUser(p.User);
        var roomSnap = SnapRoom(room, false);
        foreach (var q in PeersIn(room))
            To(q, c =>
            {
                var cr = MirrorRoom(c, roomSnap, false);
                var cu = Mirror(c, userSnap);
                cr.Users.Remove(cu);
                if (cu.IsItMe)
                {
                    cr.IsJoined = false;
                    cr.Users.Clear();
                    if (c.LastJoinedRoom == cr) c.LastJoinedRoom = c.JoinedRooms.LastOrDefault();
                }
                foreach (var u in c.UserManager.Users.Values.Where(u => !u.IsItMe && !c.JoinedRooms.Any(r => r.ContainsUser(u))).ToList()) c.UserManager.Users.Remove(u.Id);
                c.Dispatch(SFSEvent.USER_EXIT_ROOM, "user", cu, "room", cr);
            });
        room.Users.Remove(p.User);
        p.Rooms.Remove(room);
        if (createdRooms.Contains(room) && room.Users.Count == 0)
        {
            rooms.Remove(room);
            createdRooms.Remove(room);
            foreach (var q in peers)
                To(q, c =>
                {
                    var cr = c.RoomManager.GetRoomById(roomSnap.Id);
                    if (cr == null) return;
                    c.RoomManager.Rooms.Remove(cr);
                    c.Dispatch(SFSEvent.ROOM_REMOVE, "room", cr);
                });
        }
    }

    static void LeaveAll(Peer p)
    {
        foreach (var r in p.Rooms.ToList()) Leave(p, r);
    }

    static void CreateRoom(Peer p, CreateRoomRequest cr)
    {
        var s = cr.Settings;
        if (string.IsNullOrEmpty(s?.Name) || GetRoom(s.Name) != null)
        {
            To(p, c => c.Dispatch(SFSEvent.ROOM_CREATION_ERROR, "errorMessage", "A room named " + s?.Name + " already exists or the name is empty", "errorCode", (short)12));
            return;
        }
        var vars = s.Variables?.ToDictionary(v => v.Name, v => v.Value);
        var room = (SFSRoom)AddRoom(s.Name, vars, s.IsGame, s.MaxUsers > 0 ? s.MaxUsers : 10);
        room.Password = s.Password;
        createdRooms.Add(room);
        if (cr.AutoJoin) { if (p.Client != null) p.Client.IsJoining = true; Join(p, room, s.Password, cr.RoomToLeave?.Id ?? -1); }
    }

    static void Extension(Peer p, ExtensionRequest e)
    {
        var prms = (ISFSObject)SFSValue.Copy(e.Params);
        ExtensionRequests.Add((e.Command, prms, p.User.Name));
        ISFSObject answer;
        if (extensionHandlers.TryGetValue(e.Command, out var handler)) answer = handler(prms, p.User);
        else if (IsPayment(e.Command)) answer = PaymentAnswer(p, e.Command);
        else if (ResponseFile(e.Command) is string file) answer = SFSObject.NewFromJsonData(File.ReadAllText(file));
        else if (e.Command == "GET_STORE_MEMBERSHIPS") { answer = Result("OK", null); answer.PutSFSArray("storeMemberships", new SFSArray()); }
        else answer = prms;
        if (answer != null) SendExtension(p, e.Command, answer);
    }

    static bool IsPayment(string cmd)
    {
        var c = cmd.ToUpperInvariant();
        return c.Contains("PAYMENT") || c.Contains("PURCHASE") || c.Contains("REDEEM") || c.Contains("ACCESS_KEY") || c.Contains("SUBSCRI")
            || (c.Contains("MEMBERSHIP") && !c.StartsWith("GET_"));
    }

    static ISFSObject PaymentAnswer(Peer p, string cmd)
    {
        if (!PaymentsAccepted)
            return Result("REFUSED", cmd == "REDEEM_CODE" ? "This code is not valid." :
                cmd == "ACCESS_KEY_AUTHENTICATION" ? "This access key is not valid." : "Payment declined: the server takes no payments.");
        var ok = Result("OK", null);
        if (cmd == "PAYMENT") ok.PutUtfString("transactionId", "standin-" + (++nextTransaction));
        if (cmd == "PAYMENT" || cmd.ToUpperInvariant().Contains("MEMBERSHIP"))
            SetUserVars(p, new List<UserVariable> { new SFSUserVariable("membership", true) });
        return ok;
    }

    static SFSObject Result(string code, string message)
    {
        var o = new SFSObject();
        o.PutUtfString("RESULT_CODE", code);
        if (message != null) o.PutUtfString("RESULT_MESSAGE", message);
        return o;
    }

    static void SendExtension(Peer p, string cmd, ISFSObject prms)
    {
        var copy = (SFSObject)SFSValue.Copy(prms);
        To(p, c => c.Dispatch(SFSEvent.EXTENSION_RESPONSE, "cmd", cmd, "params", copy));
    }

    static void PublicMessage(Peer p, SFSRoom room, string message, ISFSObject data)
    {
        if (room == null || !p.Rooms.Contains(room)) { UnityEngine.Debug.LogWarning("[GameServerStandIn] Public message outside a joined room is dropped"); return; }
        var sender = SnapUser(p.User);
        var rs = SnapRoom(room, false);
        foreach (var q in PeersIn(room))
        {
            var copy = data == null ? null : (ISFSObject)SFSValue.Copy(data);
            To(q, c => c.Dispatch(SFSEvent.PUBLIC_MESSAGE, "room", MirrorRoom(c, rs, false), "sender", Mirror(c, sender), "message", message, "data", copy));
        }
    }

    static void ObjectMessage(Peer p, SFSRoom room, ISFSObject obj, ICollection<User> recipients)
    {
        if (room == null || !p.Rooms.Contains(room)) return;
        var sender = SnapUser(p.User);
        foreach (var q in PeersIn(room).Where(q => q != p && (recipients == null || recipients.Any(u => u.Id == q.User.Id))))
        {
            var copy = (SFSObject)SFSValue.Copy(obj);
            To(q, c => c.Dispatch(SFSEvent.OBJECT_MESSAGE, "sender", Mirror(c, sender), "message", copy));
        }
    }

    static void SetUserVars(Peer p, List<UserVariable> vars)
    {
        foreach (var v in vars) p.User.Vars.Set(Clone(v));
        var changed = vars.Select(v => v.Name).ToList();
        var snap = SnapUser(p.User);
        foreach (var q in peers.Where(q => q == p || q.Rooms.Intersect(p.Rooms).Any()))
            To(q, c => c.Dispatch(SFSEvent.USER_VARIABLES_UPDATE, "user", Mirror(c, snap), "changedVars", new ArrayList(changed)));
    }

    static void SetRoomVars(SFSRoom room, List<RoomVariable> vars)
    {
        foreach (var v in vars) room.Vars.Set((RoomVariable)Clone(v));
        var changed = vars.Select(v => v.Name).ToList();
        var snap = SnapRoom(room, false);
        foreach (var q in PeersIn(room))
            To(q, c => c.Dispatch(SFSEvent.ROOM_VARIABLES_UPDATE, "room", MirrorRoom(c, snap, false), "changedVars", new ArrayList(changed)));
    }

    // ---------------- copies between the server's model and each client's ----------------

    static UserVariable Clone(UserVariable v) => v is SFSUserVariable s ? s.Clone() : new SFSUserVariable(v.Name, SFSValue.Copy(v.Value), v.Type);

    static SFSUser SnapUser(SFSUser u)
    {
        var s = new SFSUser(u.Id, u.Name);
        foreach (var v in u.GetVariables()) s.Vars.Set(Clone(v));
        return s;
    }

    static SFSRoom SnapRoom(SFSRoom r, bool withUsers)
    {
        var s = new SFSRoom(r.Id, r.Name) { IsGame = r.IsGame, MaxUsers = r.MaxUsers, Password = r.Password };
        foreach (var v in r.GetVariables()) s.Vars.Set((RoomVariable)Clone(v));
        if (withUsers) s.Users.AddRange(r.Users.Select(u => SnapUser((SFSUser)u)));
        return s;
    }

    // The client's own object for this user (one per id, so callers may compare references), updated to the snapshot.
    static SFSUser Mirror(SmartFox c, SFSUser snap, bool isMe = false)
    {
        if (!(c.UserManager.GetUserById(snap.Id) is SFSUser u))
            c.UserManager.Users[snap.Id] = u = new SFSUser(snap.Id, snap.Name, isMe || c.MySelf?.Id == snap.Id);
        u.Vars.Clear();
        foreach (var v in snap.GetVariables()) u.Vars.Set(Clone(v));
        return u;
    }

    static SFSRoom MirrorRoom(SmartFox c, SFSRoom snap, bool withUsers)
    {
        if (!(c.RoomManager.GetRoomById(snap.Id) is SFSRoom r)) c.RoomManager.Rooms.Add(r = new SFSRoom(snap.Id, snap.Name));
        // The client's copy of the room gets the room's password. A SmartFox server tells clients
        // only whether a room is password protected, never the password itself.
        r.IsGame = snap.IsGame; r.MaxUsers = snap.MaxUsers; r.Password = snap.Password;
        r.Vars.Clear();
        foreach (var v in snap.GetVariables()) r.Vars.Set((RoomVariable)Clone(v));
        if (withUsers) { r.Users.Clear(); r.Users.AddRange(snap.Users.Select(u => Mirror(c, (SFSUser)u))); }
        return r;
    }

    static User AddToRoom(SmartFox c, SFSRoom roomSnap, SFSUser userSnap)
    {
        var r = MirrorRoom(c, roomSnap, false);
        var u = Mirror(c, userSnap);
        if (!r.Users.Contains(u)) r.Users.Add(u);
        return u;
    }

    // ---------------- helpers ----------------

    static void To(Peer p, Action<SmartFox> arrival)
    {
        var c = p.Client;
        if (c != null && connected.Contains(c)) c.Post(() => arrival(c));
    }

    static IEnumerable<Peer> PeersIn(SFSRoom room) => peers.Where(q => q.Rooms.Contains(room)).ToList();
    static SFSRoom ServerRoom(Room clientRoom) => rooms.FirstOrDefault(r => r.Id == clientRoom.Id);
    static Peer PeerOf(string name) => peers.FirstOrDefault(p => p.User.Name == name) ?? throw new ArgumentException("No such user: " + name);

    // The response file for an extension command: <cmd>.json in a ServerData folder under the data root (src/).
    static string ResponseFile(string cmd)
    {
        var root = UnityEngine.EngineStandIn.DataRoot;
        if (responseFiles == null || responseFilesRoot != root)
        {
            responseFilesRoot = root;
            responseFiles = new Dictionary<string, string>();
            if (Directory.Exists(root))
                foreach (var dir in Directory.EnumerateDirectories(root, "ServerData", SearchOption.AllDirectories))
                    foreach (var f in Directory.EnumerateFiles(dir, "*.json"))
                        responseFiles.TryAdd(Path.GetFileNameWithoutExtension(f), f);
        }
        return responseFiles.TryGetValue(cmd, out var file) ? file : null;
    }
}
