// The game's string helpers: enum parsing, splitting command lists into lines, NGUI colour markup.
using System;
using UnityEngine;

public static class StringUtil
{
	public static T ParseEnum<T>(this string value) where T : struct
	{
		return (T)Enum.Parse(typeof(T), value.Trim(), true);
	}

	// The non-empty lines of the text, trimmed.
	public static string[] SplitStringByNewlines(string text)
	{
		if (string.IsNullOrEmpty(text))
			return new string[0];
		string[] lines = text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
		return Array.FindAll(Array.ConvertAll(lines, l => l.Trim()), l => l.Length > 0);
	}

	// Wraps the text in NGUI colour markup: "[rrggbb]text[-]".
	public static string NguiEncase(Color color, string text)
	{
		Color32 c = color;
		return string.Format("[{0:x2}{1:x2}{2:x2}]{3}[-]", c.r, c.g, c.b, text);
	}
}
