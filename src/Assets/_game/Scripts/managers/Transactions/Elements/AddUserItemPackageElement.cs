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

    public override bool Apply(ISFSObject obj)
    {
        throw new NotImplementedException();
    }

    public override ISFSObject ToSFSObject()
    {
        ISFSObject sfsobj = base.ToSFSObject();

        if ( Obj == null || Obj.IsEmpty() )
            return null;

        ISFSArray changesSfsArr = new SFSArray();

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

		if ( changesSfsArr.Count > 0 )
            sfsobj.PutSFSArray("ITEM_CHANGES", changesSfsArr);

        return sfsobj;
    }
}
