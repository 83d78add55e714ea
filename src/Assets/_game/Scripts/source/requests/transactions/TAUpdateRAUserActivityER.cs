/*
 * Sends UPDATE_RA_USER_ACTIVITY with the activity that InitializeData serialises under
 * "userActivity". A null activity leaves that key out. The handler gets true only when the server
 * answers OK.
 */
using System;
using Sfs2X;
using Sfs2X.Entities.Data;
using ResistanceAcademy;

public class TAUpdateRAUserActivityER : TAExtensionRequest<bool>
{
    public TAUpdateRAUserActivityER(SmartFox sf, Action<bool> onResponse)
		: base(sf, onResponse)
    {

    }

	public void InitializeData(UserActivityData userActivity)
    {
        if ( userActivity != null )
            Vars.PutSFSObject("userActivity", userActivity.ToSFSObject());
    }

    protected override string Id
    {
        get
        {
            return "UPDATE_RA_USER_ACTIVITY";
        }
    }

    protected override bool ProcessResponse(SFSObject evtParams)
    {
        return IsResponseOk(evtParams);
    }

}
