// Stand-in for SmartFox 2X's requests (Sfs2X.Requests, Sfs2X.Requests.MMO): what the client sends; GameServerStandIn answers them.
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Requests
{
    public interface IRequest { }

    public class LoginRequest : IRequest
    {
        public readonly string UserName, Password, ZoneName;
        public readonly ISFSObject Params;
        public LoginRequest(string userName, string password = "", string zoneName = null, ISFSObject parameters = null)
        { UserName = userName; Password = password; ZoneName = zoneName; Params = parameters; }
    }

    public class LogoutRequest : IRequest { }

    public class JoinRoomRequest : IRequest
    {
        public readonly object Id;
        public readonly string Pass;
        public readonly int? RoomIdToLeave;
        public readonly bool AsSpectator;
        public JoinRoomRequest(object id, string pass = null, int? roomIdToLeave = null, bool asSpectator = false)
        { Id = id is Room r ? r.Id : id; Pass = pass; RoomIdToLeave = roomIdToLeave; AsSpectator = asSpectator; }
    }

    public class LeaveRoomRequest : IRequest
    {
        public readonly Room Room;
        public LeaveRoomRequest(Room room = null) { Room = room; }
    }

    public class RoomExtension
    {
        public string Id { get; }
        public string ClassName { get; }
        public RoomExtension(string id, string className) { Id = id; ClassName = className; }
    }

    public class RoomSettings
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public bool IsGame { get; set; }
        public int MaxUsers { get; set; } = 10;
        public int MaxVariables { get; set; } = 5;
        public List<RoomVariable> Variables { get; set; } = new List<RoomVariable>();
        public RoomExtension Extension { get; set; }
        public RoomSettings(string name) { Name = name; }
    }

    public class CreateRoomRequest : IRequest
    {
        public readonly RoomSettings Settings;
        public readonly bool AutoJoin;
        public readonly Room RoomToLeave;
        public CreateRoomRequest(RoomSettings settings, bool autoJoin = false, Room roomToLeave = null)
        { Settings = settings; AutoJoin = autoJoin; RoomToLeave = roomToLeave; }
    }

    public class ExtensionRequest : IRequest
    {
        public readonly string Command;
        public readonly ISFSObject Params;
        public readonly Room Room;
        /// <summary>
        /// useUDP is dropped here, so every extension request takes the same path to
        /// GameServerStandIn; the SmartFox client sends the request over UDP when it is true.
        /// </summary>
        public ExtensionRequest(string extCmd, ISFSObject parameters = null, Room room = null, bool useUDP = false)
        { Command = extCmd; Params = parameters ?? new SFSObject(); Room = room; }
    }

    public class PublicMessageRequest : IRequest
    {
        public readonly string Message;
        public readonly ISFSObject Params;
        public readonly Room Room;
        public PublicMessageRequest(string message, ISFSObject parameters = null, Room targetRoom = null)
        { Message = message; Params = parameters; Room = targetRoom; }
    }

    public class ObjectMessageRequest : IRequest
    {
        public readonly ISFSObject Object;
        public readonly Room Room;
        public readonly ICollection<User> Recipients;
        public ObjectMessageRequest(ISFSObject obj, Room targetRoom = null, ICollection<User> recipients = null)
        { Object = obj; Room = targetRoom; Recipients = recipients; }
    }

    public class SetUserVariablesRequest : IRequest
    {
        public readonly List<UserVariable> Variables;
        public SetUserVariablesRequest(ICollection<UserVariable> userVariables) { Variables = userVariables.ToList(); }
    }

    public class SetRoomVariablesRequest : IRequest
    {
        public readonly List<RoomVariable> Variables;
        public readonly Room Room;
        public SetRoomVariablesRequest(ICollection<RoomVariable> roomVariables, Room room = null) { Variables = roomVariables.ToList(); Room = room; }
    }
}

namespace Sfs2X.Requests.MMO
{
    public class Vec3D
    {
        public float X, Y, Z;
        public Vec3D(float px, float py, float pz) { X = px; Y = py; Z = pz; }
    }
}
