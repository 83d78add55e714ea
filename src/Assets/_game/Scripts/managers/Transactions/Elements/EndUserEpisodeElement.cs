/*
 * Transaction element for an ended episode. It sends only the episode code, and it accepts either
 * a full episode object or a bare code back from the server.
 */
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
    // A server outcome: the episode's SFS data (name, episode_code, char_level_id), else just episodeCode.
    public override bool Apply(Sfs2X.Entities.Data.ISFSObject obj)
    {
        // If episode_code is present, the object is the full form that Episode.FromSFSObject
        // reads. Otherwise only episodeCode is read, as ToSFSObject writes it, and parsed back
        // into the enum.
        if ( obj.ContainsKey("episode_code") )
            return Apply(Episode.FromSFSObject(obj));

        Episode episode = new Episode();
        episode.Code = StringUtil.ParseEnum<EpisodeCode>(obj.GetUtfString("episodeCode"));
        return Apply(episode);
    }

    public override Sfs2X.Entities.Data.ISFSObject ToSFSObject()
    {
        Sfs2X.Entities.Data.ISFSObject sfsobj = base.ToSFSObject();

		// Requires Obj to have been set by an earlier Apply.
		sfsobj.PutUtfString("episodeCode", Obj.Code.ToString());

        return sfsobj;
    }

    public override string ToString()
    {
        return string.Format("[{0}: EpisodeCode={1}]", ElementType, Obj.Code);
    }
}
