/*
 * Sends UNLOCK_RA_CHAPTER with the chapter key that InitializeData puts under "key", so
 * InitializeData must be called before Send. The handler gets true only when the server answers
 * OK.
 */
using Sfs2X;
using Sfs2X.Entities.Data;
using System;


public class TAUnlockRAChapterER : TAExtensionRequest<bool>
{
    public TAUnlockRAChapterER(SmartFox sf, Action<bool> onResponse)
		: base(sf, onResponse)
    {

    }

    public void InitializeData(string chapterKey)
    {
        Vars.PutUtfString("key", chapterKey);
    }

    protected override string Id
    {
        get
        {
            return "UNLOCK_RA_CHAPTER";
        }
    }

    protected override bool ProcessResponse(SFSObject evtParams)
    {
        return IsResponseOk(evtParams);
    }

}
