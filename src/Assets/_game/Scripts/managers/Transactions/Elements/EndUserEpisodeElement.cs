using System;

public class EndUserEpisodeElement : GenericTransactionElement<Episode>
{
    public const string Type = "END_USER_EPISODE";

    // --- Construction -------------------

    public override string ElementType
    {
        get
        {
            return Type;
        }
    }

    public EndUserEpisodeElement(OnApplyHandler<Episode> onApplyHandler)
        : base(onApplyHandler)
    {
    }

    // --- Transaction element -------------------
    public override bool Apply(Sfs2X.Entities.Data.ISFSObject obj)
    {
        throw new NotImplementedException();
    }

    public override Sfs2X.Entities.Data.ISFSObject ToSFSObject()
    {
        Sfs2X.Entities.Data.ISFSObject sfsobj = base.ToSFSObject();

		sfsobj.PutUtfString("episodeCode", Obj.Code.ToString());

        return sfsobj;
    }

    public override string ToString()
    {
        return string.Format("[{0}: EpisodeCode={1}]", ElementType, Obj.Code);
    }
}
