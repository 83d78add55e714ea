// The game's SmartFox object helpers: long strings travel as a UTF string array (SmartFox caps one UTF string at 32767 bytes),
// and a request is checked against the message size limit before it is sent.
using System.Text;
using Sfs2X.Entities.Data;
using UnityEngine;

public static class SFSObjectExtensions
{
	private const int MaxUtfStringBytes = 32767;
	private const int MaxMessageBytes = 512 * 1024;

	public static void PutUtfStringOrArray(this ISFSObject obj, string key, string value)
	{
		if (value == null || Encoding.UTF8.GetByteCount(value) <= MaxUtfStringBytes)
		{
			obj.PutUtfString(key, value);
			return;
		}

		var parts = new System.Collections.Generic.List<string>();
		int start = 0;
		while (start < value.Length)
		{
			// 10000 chars are at most 30000 UTF-8 bytes; never split a surrogate pair.
			int length = System.Math.Min(10000, value.Length - start);
			if (start + length < value.Length && char.IsHighSurrogate(value[start + length - 1]))
				length--;
			parts.Add(value.Substring(start, length));
			start += length;
		}
		obj.PutUtfStringArray(key, parts.ToArray());
	}

	public static string GetUtfStringOrArray(this ISFSObject obj, string key)
	{
		SFSDataWrapper data = obj.GetData(key);
		if (data == null)
			return null;
		string[] parts = data.Data as string[];
		return parts != null ? string.Concat(parts) : data.Data as string;
	}

	public static bool DoSendLimitCheck(this ISFSObject obj, string context)
	{
		int size = Encoding.UTF8.GetByteCount(obj.ToJson());
		if (size <= MaxMessageBytes)
			return true;
		Debug.LogError(context + " message is " + size + " bytes, over the send limit of " + MaxMessageBytes + " bytes");
		return false;
	}
}
