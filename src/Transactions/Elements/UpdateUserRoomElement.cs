/*
 * Transaction element for a room's user details, carried as a room key and an XML string.
 */
using System;
using Sfs2X.Entities.Data;

public struct RoomUpdate
{
	public string RoomKey;
	public string UserDetailsXml;

    public override string ToString()
    {
        return string.Format("Key={0}, Details={1}", RoomKey, UserDetailsXml);
    }
}

public class UpdateUserRoomElement : GenericTransactionElement<RoomUpdate>
{
    public const string Type = "UPDATE_USER_ROOM";

    // --- Construction -------------------

    public override string ElementType
    {
        get
        {
            return Type;
        }
    }

    public UpdateUserRoomElement(OnApplyHandler<RoomUpdate> onApplyHandler)
        : base(onApplyHandler)
    {
    }

    // --- Transaction element -------------------
    // A server outcome: ROOM_CHANGE {ROOM_KEY, DETAILS}, as ToSFSObject writes it.
    public override bool Apply(ISFSObject obj)
    {
        ISFSObject change = obj.GetSFSObject("ROOM_CHANGE");
        if ( change == null )
            return false;

        RoomUpdate update = new RoomUpdate();
        update.RoomKey = change.GetUtfString("ROOM_KEY");
        // DETAILS may arrive as a string or an array and is read back into one string, matching
        // PutUtfStringOrArray in ToSFSObject.
        update.UserDetailsXml = change.GetUtfStringOrArray("DETAILS");

        return Apply(update);
    }

    public override ISFSObject ToSFSObject()
    {
        ISFSObject sfsobj = base.ToSFSObject();

		// RoomUpdate is a struct, so Obj is never null. Before any Apply its fields are null, so
		// this returns null and Transaction.AddElement drops the element. An empty details string
		// has the same effect.
		if ( string.IsNullOrEmpty(Obj.RoomKey) || string.IsNullOrEmpty(Obj.UserDetailsXml) )
            return null;

        SFSObject roomChangeSfsObj = new SFSObject();

        roomChangeSfsObj.PutUtfString("ROOM_KEY", Obj.RoomKey);
		roomChangeSfsObj.PutUtfStringOrArray("DETAILS", Obj.UserDetailsXml);

        sfsobj.PutSFSObject("ROOM_CHANGE", roomChangeSfsObj);

        return sfsobj;
    }

    public override bool IsSupersededBy(TransactionElement e)
    {
        bool baseResult = base.IsSupersededBy(e);

        UpdateUserRoomElement updateUserRoomElement = e as UpdateUserRoomElement;

        if ( updateUserRoomElement == null )
            return baseResult;

        // Two updates for the same room key supersede each other, so a transaction holds only the
        // newest details for each room. Elements of other types fall back to the base result,
        // which is false.
        return updateUserRoomElement.Obj.RoomKey == Obj.RoomKey;
    }
}
