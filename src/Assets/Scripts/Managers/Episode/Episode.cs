/*
 * Holds one episode's name, code and highest character level id, read from a server SFS object by
 * its "name", "episode_code" and "char_level_id" fields.
 */
using System;
using UnityEngine;
using Sfs2X.Entities.Data;

public struct Episode
{
	public string Name;
	public EpisodeCode Code;
	public int MaxCharLevelId;
	
	public static Episode FromSFSObject(ISFSObject obj)
	{
		Episode episode;
		
		try
		{
			episode.Name = obj.GetUtfString("name");
			episode.Code = StringUtil.ParseEnum<EpisodeCode>(obj.GetUtfString("episode_code"));
			episode.MaxCharLevelId = obj.GetInt("char_level_id");
		}
		catch(Exception exception)
		{
			// Any failed read or enum parse, even after some fields were set, is logged and the
			// whole record falls back to prologue values.
			Debug.LogException(exception);
			episode.Name = "Prologue";
			episode.Code = EpisodeCode.EP00;
			episode.MaxCharLevelId = 5;
			return episode;
		}
		
		
		
		return episode;
	}
}
