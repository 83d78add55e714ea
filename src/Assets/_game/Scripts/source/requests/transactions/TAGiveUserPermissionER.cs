using System;
using Sfs2X;
using Sfs2X.Entities.Data;

// Asks the server to give the user permission codes (after a purchase, or a developer's command); the server decides.
public class TAGiveUserPermissionER : TAExtensionRequest<bool>
{
	public TAGiveUserPermissionER(SmartFox sf, Action<bool> onResponse)
		: base(sf, onResponse)
	{
	}

	public void Initialize(string[] permissions)
	{
		Vars.PutUtfStringArray("PERMISSIONS", permissions ?? new string[0]);
	}

	protected override string Id { get { return "GIVE_USER_PERMISSION"; } }

	protected override bool ProcessResponse(SFSObject evtParams)
	{
		return IsResponseOk(evtParams);
	}
}
