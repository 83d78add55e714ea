/*
 * Helper methods on episode codes: pull the two-digit episode number out of a code's name, map
 * codes to permission strings and season pass numbers, and step to the next code or compare codes.
 * Stepping and comparing both use the enum's underlying integer order, so they depend on the order
 * in which the codes are declared.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public static class EpisodeCodeExtensions
{
	public static int ToEpisodeNum(this EpisodeCode code)
	{
		string codeString = code.ToString();
		
		// The name needs letters, exactly two digits and an optional _A or _B ending. For example,
		// "EP01_A" gives episode number "01", which parses to 1, and "None" fails the match and
		// gives 0.
		Match regexMatch = (new Regex(
			"^(?<prefix>[A-Za-z]{2,})(?<episodenumber>[0-9][0-9])(?:_(?<postfix>A|B))?$",
			RegexOptions.IgnoreCase)).Match(codeString);
		
		if(regexMatch.Success)
		{
			GroupCollection matchGroups = regexMatch.Groups;
			
			if(matchGroups != null && matchGroups.Count > 0)
			{
				string episodeNumberString = matchGroups["episodenumber"].Value;
				
				try
				{
					return Int32.Parse(episodeNumberString);
				}
				catch(Exception exception)
				{
					Debug.LogException(exception);
				}
			}
		}
		
		return 0;
	}
	
	public static string ToPermissionCode(this EpisodeCode code)
	{
		// None throws NotSupportedException, and any code without a case here throws
		// NotImplementedException rather than returning a default.
		switch(code)
		{
			case EpisodeCode.None:
				throw new NotSupportedException();
			case EpisodeCode.EP00:
				return PermissionCode.Prologue;
			case EpisodeCode.EP01_A:
				return PermissionCode.Episode01_A;
			case EpisodeCode.EP01_B:
				return PermissionCode.Episode01_B;
			case EpisodeCode.EP02_A:
				return PermissionCode.Episode02_A;
			case EpisodeCode.EP02_B:
				return PermissionCode.Episode02_B;
			case EpisodeCode.EP03:
				return PermissionCode.Episode03;
			case EpisodeCode.EP04:
				return PermissionCode.Episode04;
			default:
				throw new NotImplementedException();
		}
	}
	
	public static int ToSeasonPassNum(this EpisodeCode code)
	{
		// Only EP00 maps to a season pass (number 1); every other code except None gives -1.
		switch(code)
		{
			case EpisodeCode.None:
				throw new NotSupportedException();
			case EpisodeCode.EP00:
				return 1;
			default:
				return -1;
		}
	}
	
	public static EpisodeCode GetNextEpisodeCode(this EpisodeCode code)
	{
		int episodeInt = (int) code;
		++episodeInt;
		
		// Takes the code whose underlying value is one higher; if that value is not declared, for
		// example after the last code, the result is None.
		EpisodeCode returnEpisodeCode = (EpisodeCode) Enum.ToObject(typeof(EpisodeCode), episodeInt);
		
		if(Enum.IsDefined(typeof(EpisodeCode), returnEpisodeCode))
		{
			return returnEpisodeCode;
		}
		
		return EpisodeCode.None;
	}
	
	public static bool IsAfter(this EpisodeCode code, EpisodeCode beforeCode)
	{
		// Compares underlying values, so "after" means declared later in the enum.
		return code > beforeCode;
	}
}
