using System;
using Sfs2X;
using Sfs2X.Entities.Data;

// Tells the server the user abandons a side quest; the answer says whether it was dropped.
public class TAAbandonQuestER : TAExtensionRequest<bool>
{
	public TAAbandonQuestER(SmartFox sf, Action<bool> onResponse)
		: base(sf, onResponse)
	{
	}

	public void InitializeData(string questKey)
	{
		Vars.PutUtfString("QUEST_KEY", questKey);
	}

	protected override string Id { get { return "ABANDON_QUEST"; } }

	protected override bool ProcessResponse(SFSObject evtParams)
	{
		return IsResponseOk(evtParams);
	}
}
