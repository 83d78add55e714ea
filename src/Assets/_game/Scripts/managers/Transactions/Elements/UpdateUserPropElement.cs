/*
 * Transaction element that changes a prop's state or active flag. The prop is addressed by a room
 * key and a prop key joined by a dot.
 */
using System;
using Sfs2X.Entities.Data;

/// <summary>
/// NewState and NewIsActive may each be left null, and ToSFSObject then omits STATE or ACTIVE.
/// </summary>
public struct PropUpdate
{
	public string PropPath;
	public string NewState;
	public bool? NewIsActive;

    public override string ToString()
    {
        return string.Format("Path={0}, State={1}, IsActive={2}", PropPath, NewState, NewIsActive);
    }
}

public class UpdateUserPropElement : GenericTransactionElement<PropUpdate>
{
    public const string Type = "UPDATE_USER_PROP";

    // --- Construction -------------------

    public override string ElementType
    {
        get
        {
            return Type;
        }
    }

    public UpdateUserPropElement(OnApplyHandler<PropUpdate> onApplyHandler)
        : base(onApplyHandler)
    {
    }

    // --- Transaction element -------------------
    // A server outcome: PROP_CHANGE {ROOM_KEY, PROP_KEY, STATE, ACTIVE}, as ToSFSObject writes it.
    public override bool Apply(ISFSObject obj)
    {
        ISFSObject change = obj.GetSFSObject("PROP_CHANGE");
        if ( change == null )
            return false;

        PropUpdate update = new PropUpdate();
        update.PropPath = change.GetUtfString("ROOM_KEY") + "." + change.GetUtfString("PROP_KEY");
        update.NewState = change.GetUtfString("STATE");
        if ( change.ContainsKey("ACTIVE") )
            update.NewIsActive = bool.Parse(change.GetUtfString("ACTIVE"));

        return Apply(update);
    }

    public override ISFSObject ToSFSObject()
    {
        ISFSObject sfsobj = base.ToSFSObject();

        SFSObject propSfsObj = new SFSObject();

        // PropPath must contain a dot. "hall.door" gives ROOM_KEY hall and PROP_KEY door, anything
        // after a second dot is dropped, and a path with no dot throws here.
        string[] parts = Obj.PropPath.Split('.');

        propSfsObj.PutUtfString("ROOM_KEY", parts[0]);
        propSfsObj.PutUtfString("PROP_KEY", parts[1]);

		if ( Obj.NewState != null )
		    propSfsObj.PutUtfString("STATE", Obj.NewState);

        if ( Obj.NewIsActive != null )
            propSfsObj.PutUtfString("ACTIVE", Obj.NewIsActive.ToString());


        sfsobj.PutSFSObject("PROP_CHANGE", propSfsObj);

        return sfsobj;
    }
}
