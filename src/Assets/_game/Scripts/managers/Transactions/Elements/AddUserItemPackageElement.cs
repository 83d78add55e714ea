/*
 * Carries an item package through a transaction. Apply turns a server ITEM_CHANGES list into a
 * Package and passes it through the handlers. ToSFSObject flattens the stored package into
 * per-item count changes for sending.
 */
using System;
using Item;
using Sfs2X.Entities.Data;

public class AddUserItemPackageElement : GenericTransactionElement<Package>
{
    public const string Type = "ADD_USER_ITEM_PACKAGE";

    // --- Construction -------------------

    public override string ElementType
    {
        get
        {
            return Type;
        }
    }

    public AddUserItemPackageElement(OnApplyHandler<Package> onApplyHandler, OnProcessHandler<Package> onProcessHandler)
        : base(onApplyHandler, onProcessHandler)
    {
    }

    // --- Transaction element -------------------

    // A server outcome: ITEM_CHANGES [{ITEM_KEY, COUNT}], as ToSFSObject writes it.
    public override bool Apply(ISFSObject obj)
    {
        ISFSArray changes = obj.GetSFSArray("ITEM_CHANGES");
        if ( changes == null )
            return false;

        // An empty ITEM_CHANGES array still produces, and applies, an empty Package.
        var items = new System.Collections.Generic.List<PackageItem>();
        for ( int i = 0; i < changes.Count; ++i )
        {
            ISFSObject change = changes.GetSFSObject(i);
            items.Add(new PackageItem(change.GetUtfString("ITEM_KEY"), change.GetInt("COUNT")));
        }

        return Apply(new Package(items));
    }

    public override ISFSObject ToSFSObject()
    {
        ISFSObject sfsobj = base.ToSFSObject();

        // A null result makes Transaction.AddElement refuse the element, so empty packages are
        // never queued.
        if ( Obj == null || Obj.IsEmpty() )
            return null;

        ISFSArray changesSfsArr = new SFSArray();

        // Aether and RP are sent as ordinary item changes keyed CUR_Aether and CUR_RP. Zero
        // amounts and null items are skipped.
        if ( Obj.Aether != 0 )
            changesSfsArr.AddSFSObject(UserItem.ToSFSItemChange("CUR_Aether", Obj.Aether));

        if ( Obj.RP != 0 )
            changesSfsArr.AddSFSObject(UserItem.ToSFSItemChange("CUR_RP", Obj.RP));

        foreach ( PackageItem packageItem in Obj.Items )
        {
            if ( packageItem == null || packageItem.Amount == 0 )
                continue;
            
            changesSfsArr.AddSFSObject(UserItem.ToSFSItemChange(packageItem.ItemKey, packageItem.Amount));
        }

		// If every amount was zero, the object is sent with only its type and no ITEM_CHANGES key.
		if ( changesSfsArr.Count > 0 )
            sfsobj.PutSFSArray("ITEM_CHANGES", changesSfsArr);

        return sfsobj;
    }
}
