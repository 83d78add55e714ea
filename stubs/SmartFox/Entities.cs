// Stand-in for SmartFox 2X's entities (Sfs2X.Entities, .Variables, .Managers): users, rooms, user/room variables and the client's look-ups.
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities.Variables
{
    public enum VariableType { NULL = 0, BOOL = 1, INT = 2, DOUBLE = 3, STRING = 4, OBJECT = 5, ARRAY = 6 }

    public interface UserVariable
    {
        string Name { get; }
        VariableType Type { get; }
        object Value { get; }
        bool IsNull();
        bool GetBoolValue();
        int GetIntValue();
        double GetDoubleValue();
        string GetStringValue();
        ISFSObject GetSFSObjectValue();
        ISFSArray GetSFSArrayValue();
    }

    public interface RoomVariable : UserVariable
    {
        bool IsPrivate { get; set; }
        bool IsPersistent { get; set; }
    }

    public class SFSUserVariable : UserVariable
    {
        public string Name { get; }
        public VariableType Type { get; }
        public object Value { get; }

        public SFSUserVariable(string name, object val) : this(name, val, TypeOf(val)) { }

        public SFSUserVariable(string name, object val, VariableType type)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Type = type;
            Value = val is float || val is short || val is byte ? Convert.ChangeType(val, val is float ? typeof(double) : typeof(int)) : val;
        }

        static VariableType TypeOf(object v)
        {
            if (v == null) return VariableType.NULL;
            if (v is bool) return VariableType.BOOL;
            if (v is int || v is short || v is byte || v is long) return VariableType.INT;
            if (v is double || v is float) return VariableType.DOUBLE;
            if (v is string) return VariableType.STRING;
            if (v is ISFSObject) return VariableType.OBJECT;
            if (v is ISFSArray) return VariableType.ARRAY;
            throw new ArgumentException("Unsupported variable value type: " + v.GetType().Name);
        }

        T Read<T>() => SFSValue.Read<T>(Value, "variable '" + Name + "'");
        public bool IsNull() => Type == VariableType.NULL || Value == null;
        public bool GetBoolValue() => Read<bool>();
        public int GetIntValue() => Read<int>();
        public double GetDoubleValue() => Read<double>();
        public string GetStringValue() => Read<string>();
        public ISFSObject GetSFSObjectValue() => Read<ISFSObject>();
        public ISFSArray GetSFSArrayValue() => Read<ISFSArray>();

        internal virtual UserVariable Clone() => new SFSUserVariable(Name, SFSValue.Copy(Value), Type);
        public override string ToString() => $"[{GetType().Name}: {Name}, type: {Type}, value: {Value}]";
    }

    public class SFSRoomVariable : SFSUserVariable, RoomVariable
    {
        public bool IsPrivate { get; set; }
        public bool IsPersistent { get; set; }

        public SFSRoomVariable(string name, object val) : base(name, val) { }
        public SFSRoomVariable(string name, object val, VariableType type) : base(name, val, type) { }

        internal override UserVariable Clone() => new SFSRoomVariable(Name, SFSValue.Copy(Value), Type) { IsPrivate = IsPrivate, IsPersistent = IsPersistent };
    }

    internal class VariableSet<V> where V : class, UserVariable
    {
        readonly List<V> list = new List<V>();
        public V Get(string name) => list.FirstOrDefault(v => v.Name == name);
        public List<V> All() => new List<V>(list);
        public bool Contains(string name) => Get(name) != null;
        public void Set(V v)
        {
            int i = list.FindIndex(x => x.Name == v.Name);
            if (v.IsNull()) { if (i >= 0) list.RemoveAt(i); }
            else if (i >= 0) list[i] = v;
            else list.Add(v);
        }
        public void Clear() => list.Clear();
    }
}

namespace Sfs2X.Entities
{
    /// <summary>
    /// Only part of SmartFox 2X's User interface is imitated here. The library's User also has
    /// members such as PrivilegeId, IsGuest and IsPlayer.
    /// </summary>
    public interface User
    {
        int Id { get; }
        string Name { get; }
        bool IsItMe { get; }
        UserVariable GetVariable(string name);
        List<UserVariable> GetVariables();
        bool ContainsVariable(string name);
    }

    public class SFSUser : User
    {
        internal readonly VariableSet<UserVariable> Vars = new VariableSet<UserVariable>();
        public int Id { get; }
        public string Name { get; }
        public bool IsItMe { get; internal set; }

        public SFSUser(int id, string name, bool isItMe = false) { Id = id; Name = name; IsItMe = isItMe; }

        public UserVariable GetVariable(string name) => Vars.Get(name);
        public List<UserVariable> GetVariables() => Vars.All();
        public bool ContainsVariable(string name) => Vars.Contains(name);
        public override string ToString() => $"[User: {Name}, Id: {Id}, isMe: {IsItMe}]";
    }

    /// <summary>
    /// Only part of SmartFox 2X's Room interface is imitated here. The library's Room also has
    /// members such as GroupId, IsHidden, IsPasswordProtected and UserCount.
    /// </summary>
    public interface Room
    {
        int Id { get; }
        string Name { get; }
        bool IsGame { get; }
        bool IsJoined { get; }
        int MaxUsers { get; }
        List<User> UserList { get; }
        User GetUserById(int id);
        User GetUserByName(string name);
        bool ContainsUser(User user);
        RoomVariable GetVariable(string name);
        List<RoomVariable> GetVariables();
        bool ContainsVariable(string name);
    }

    public class SFSRoom : Room
    {
        internal readonly VariableSet<RoomVariable> Vars = new VariableSet<RoomVariable>();
        internal readonly List<User> Users = new List<User>();
        public int Id { get; }
        public string Name { get; }
        public bool IsGame { get; internal set; }
        public bool IsJoined { get; internal set; }
        public int MaxUsers { get; internal set; }
        internal string Password;

        public SFSRoom(int id, string name) { Id = id; Name = name; }

        public List<User> UserList => new List<User>(Users);
        public User GetUserById(int id) => Users.FirstOrDefault(u => u.Id == id);
        public User GetUserByName(string name) => Users.FirstOrDefault(u => u.Name == name);
        public bool ContainsUser(User user) => Users.Contains(user);
        public RoomVariable GetVariable(string name) => Vars.Get(name);
        public List<RoomVariable> GetVariables() => Vars.All();
        public bool ContainsVariable(string name) => Vars.Contains(name);
        public override string ToString() => $"[Room: {Name}, Id: {Id}]";
    }
}

namespace Sfs2X.Entities.Managers
{
    public class SFSUserManager
    {
        internal readonly Dictionary<int, User> Users = new Dictionary<int, User>();
        public User GetUserById(int id) => Users.TryGetValue(id, out var u) ? u : null;
        public User GetUserByName(string name) => Users.Values.FirstOrDefault(u => u.Name == name);
    }

    public class SFSRoomManager
    {
        internal readonly List<Room> Rooms = new List<Room>();
        public bool ContainsRoom(object idOrName) => idOrName is int id ? GetRoomById(id) != null : GetRoomByName(idOrName as string) != null;
        public Room GetRoomById(int id) => Rooms.FirstOrDefault(r => r.Id == id);
        public Room GetRoomByName(string name) => Rooms.FirstOrDefault(r => r.Name == name);
        public List<Room> GetRoomList() => new List<Room>(Rooms);
        public List<Room> GetJoinedRooms() => Rooms.Where(r => r.IsJoined).ToList();
    }
}
