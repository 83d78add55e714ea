/*
 * Transaction element for one user item's new state. Apply builds a UserItem from an ITEM_CHANGE
 * object, and ToSFSObject writes the stored item back in the same shape through
 * UserItem.ToSFSItemChange.
 */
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

    // A server outcome: ITEM_CHANGE {ITEM_KEY, COUNT, IS_SEEN, DETAILS}, as ToSFSObject writes it.
    public override bool Apply(ISFSObject obj)
    {
        ISFSObject change = obj.GetSFSObject("ITEM_CHANGE");
        if ( change == null )
            return false;

        UserItem ui = new UserItem(change.GetUtfString("ITEM_KEY"), change.GetInt("COUNT"));
        // IS_SEEN and DETAILS are optional. When either is absent, the UserItem keeps what its
        // constructor set. DETAILS is parsed as XML before it is stored.
        if ( change.ContainsKey("IS_SEEN") )
            ui.IsSeen = change.GetBool("IS_SEEN");
        if ( change.ContainsKey("DETAILS") )
            ui.SetDetails(Xml.XMLNodeHandler.convert(change.GetUtfString("DETAILS")));

        return Apply(ui);
    }

    public override ISFSObject ToSFSObject()
    {
        ISFSObject sfsobj = base.ToSFSObject();

        // Either null return in this method makes Transaction.AddElement skip the element.
        if ( Obj == null )
            return null;

        ISFSObject changeSfsObj = UserItem.ToSFSItemChange(Obj.ItemKey, Obj.Count, Obj.IsSeen, Obj.Details);



        if ( changeSfsObj == null )

            return null;



        sfsobj.PutSFSObject("ITEM_CHANGE", changeSfsObj);

        return sfsobj;
    }
}
