using System;
using Item;
using Sfs2X.Entities.Data;

public class UpdateUserItemElement : GenericTransactionElement<UserItem>
{
    public const string Type = "UPDATE_USER_ITEM";

    // --- Construction -------------------

    public override string ElementType
    {
        get
        {
            return Type;
        }
    }

    public UpdateUserItemElement(OnApplyHandler<UserItem> onApplyHandler)
        : base(onApplyHandler)
    {
    }

    // --- Transaction element -------------------

    public override bool Apply(ISFSObject obj)
    {
        throw new NotImplementedException();
    }

    public override ISFSObject ToSFSObject()
    {
        ISFSObject sfsobj = base.ToSFSObject();

        if ( Obj == null )
            return null;

        ISFSObject changeSfsObj = UserItem.ToSFSItemChange(Obj.ItemKey, Obj.Count, Obj.IsSeen, Obj.Details);



        if ( changeSfsObj == null )

            return null;



        sfsobj.PutSFSObject("ITEM_CHANGE", changeSfsObj);

        return sfsobj;
    }
}
