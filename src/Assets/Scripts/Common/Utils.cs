// The game's general helpers: platform and store, the server's time format, small string and list helpers,
// and parsing a command or condition line ("Name(arg, \"text\", True)") into a method call (MethodDataObject).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Which store the running player installs from; every platform other than the iPhone and Android
/// players, the editor included, maps to None and an empty StoreName.
/// </summary>
public enum Store
{
	None,
	AppleAppStore,
	GooglePlay
}

public static class Utils
{
	private const string ServerTimeFormat = "yyyy-MM-dd HH:mm:ss";
	private const string ServerTimeFormatWithMilliseconds = "yyyy-MM-dd HH:mm:ss.fff";

	public static bool IsEditor { get { return Application.isEditor; } }
	public static bool IsMobile { get { return Platform == RuntimePlatform.IPhonePlayer || Platform == RuntimePlatform.Android; } }
	public static bool IsTouch { get { return IsMobile; } }
	public static RuntimePlatform Platform { get { return Application.platform; } }

	public static Store Store
	{
		get
		{
			switch (Platform)
			{
				case RuntimePlatform.IPhonePlayer: return Store.AppleAppStore;
				case RuntimePlatform.Android: return Store.GooglePlay;
				default: return Store.None;
			}
		}
	}

	public static string StoreName
	{
		get
		{
			switch (Store)
			{
				case Store.AppleAppStore: return "App Store";
				case Store.GooglePlay: return "Google Play";
				default: return "";
			}
		}
	}

	// Server times are UTC, "yyyy-MM-dd HH:mm:ss" (with ".fff" milliseconds when asked for).
	public static string TimeToServerFormat(DateTime time, bool withMilliseconds = false)
	{
		// Only Local times are converted; Unspecified ones are written as they stand, taken to be
		// UTC already.
		if (time.Kind == DateTimeKind.Local)
			time = time.ToUniversalTime();
		return time.ToString(withMilliseconds ? ServerTimeFormatWithMilliseconds : ServerTimeFormat, CultureInfo.InvariantCulture);
	}

	public static DateTime ParseServerTime(string time, bool withMilliseconds = false)
	{
		DateTime result;
		string[] formats = withMilliseconds
			? new[] { ServerTimeFormatWithMilliseconds, ServerTimeFormat }
			: new[] { ServerTimeFormat, ServerTimeFormatWithMilliseconds };
		// Server strings carry no zone, so they are read as UTC, and AdjustToUniversal keeps the
		// result's Kind as Utc instead of converting it to local time.
		const DateTimeStyles styles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
		// Either server format is accepted exactly; the looser TryParse fallback takes other
		// invariant-culture forms, and null or unreadable text ends in the FormatException.
		if (DateTime.TryParseExact(time, formats, CultureInfo.InvariantCulture, styles, out result)
			|| DateTime.TryParse(time, CultureInfo.InvariantCulture, styles, out result))
			return result;
		throw new FormatException("Not a server time: \"" + time + "\"");
	}

	public static bool Contains(string source, string value, StringComparison comparison)
	{
		return source != null && value != null && source.IndexOf(value, comparison) >= 0;
	}

	// The last count characters of the string (all of it when shorter).
	public static string GetLast(string source, int count)
	{
		// Null and empty strings come back unchanged; GetLast("ABCDE", 2) is "DE", and a count of
		// 5 or more returns the whole string.
		if (string.IsNullOrEmpty(source) || count >= source.Length)
			return source;
		return source.Substring(source.Length - count);
	}

	// The leading letters of a key, before its first non-letter ("REG_Forest01" -> "REG").
	public static string GetLettersBefore(string source)
	{
		if (source == null)
			return null;
		int i = 0;
		// Stops at the first digit, underscore or other non-letter, so "01A" gives an empty
		// string.
		while (i < source.Length && char.IsLetter(source[i]))
			i++;
		return source.Substring(0, i);
	}

	// Removes default entries (null, destroyed objects) from the list; a null list becomes empty.
	public static void RemoveDefault<T>(ref List<T> list)
	{
		if (list == null)
		{
			list = new List<T>();
			return;
		}
		// For value types default(T) is removed too, e.g. every 0 in a List<int>; the second test
		// uses Unity's overloaded == to catch destroyed objects whose references are not null.
		list.RemoveAll(item => EqualityComparer<T>.Default.Equals(item, default(T))
			|| (item is UnityEngine.Object && (UnityEngine.Object)(object)item == null));
	}

	/// <summary>
	/// Finds the method and converts its arguments without invoking it; Method and Arguments are
	/// set only on success, otherwise Errors says why.
	/// </summary>
	public static MethodDataObject ConvertStringToMethod<T>(string line)
	{
		MethodDataObject data = new MethodDataObject();
		line = line == null ? "" : line.Trim();
		if (line.EndsWith(";"))
			line = line.Substring(0, line.Length - 1).TrimEnd();

		string name = line;
		List<string> args = new List<string>();
		// The name is what precedes the first '('; a line without one, after dropping a single
		// trailing semicolon, is a bare name with no arguments.
		int open = line.IndexOf('(');
		if (open >= 0)
		{
			name = line.Substring(0, open).Trim();
			if (!line.EndsWith(")"))
			{
				data.Errors.Add("Missing closing bracket");
				return data;
			}
			// The argument text lies between the first '(' and the final ')': for "Give(3)" open
			// is 4 and the length 7, so Substring(5, 1) is "3".
			if (!SplitArguments(line.Substring(open + 1, line.Length - open - 2), args))
			{
				data.Errors.Add("Unterminated string argument");
				return data;
			}
		}

		if (name.Length == 0)
		{
			data.Errors.Add("No method name");
			return data;
		}

		bool found = false;
		// Overloads are tried in reflection's order and the first whose arguments convert wins,
		// clearing the errors of those rejected before it.
		foreach (MethodInfo method in typeof(T).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
		{
			if (method.Name != name)
				continue;
			found = true;
			object[] values;
			string error;
			if (TryConvertArguments(method.GetParameters(), args, out values, out error))
			{
				data.Method = method;
				data.Arguments = values;
				data.Errors.Clear();
				return data;
			}
			data.Errors.Add(error);
		}

		if (!found)
			data.Errors.Add("No public method " + typeof(T).Name + "." + name);
		return data;
	}

	// Splits "a, \"b, c\", 3" at the top-level commas; quotes (single or double) are removed from quoted arguments.
	private static bool SplitArguments(string text, List<string> args)
	{
		// Blank text means no arguments, so "Name()" takes zero while "Name(,)" gives two empty
		// ones.
		if (text.Trim().Length == 0)
			return true;

		StringBuilder current = new StringBuilder();
		char quote = '\0';
		bool wasQuoted = false;
		// Outside quotes, whitespace is skipped before an argument and after a quoted part but
		// kept inside an unquoted one; inside quotes, the other quote kind is a literal character.
		foreach (char c in text)
		{
			if (quote != '\0')
			{
				if (c == quote) quote = '\0';
				else current.Append(c);
			}
			else if (c == '"' || c == '\'')
			{
				quote = c;
				wasQuoted = true;
			}
			else if (c == ',')
			{
				// Quoted arguments keep their spaces while unquoted ones are trimmed, so a, " b"
				// gives "a" and " b".
				args.Add(wasQuoted ? current.ToString() : current.ToString().Trim());
				current.Length = 0;
				wasQuoted = false;
			}
			else if (!char.IsWhiteSpace(c) || (!wasQuoted && current.Length > 0))
				current.Append(c);
		}
		// An unclosed quote fails the whole split.
		if (quote != '\0')
			return false;
		// Because the last argument is added after the loop, a trailing comma yields a final empty
		// argument.
		args.Add(wasQuoted ? current.ToString() : current.ToString().Trim());
		return true;
	}

	private static bool TryConvertArguments(ParameterInfo[] parameters, List<string> args, out object[] values, out string error)
	{
		values = new object[parameters.Length];
		error = null;
		// Surplus arguments fail; missing trailing ones take the optional parameters' defaults.
		if (args.Count > parameters.Length)
		{
			error = "Too many arguments: " + args.Count + " given, " + parameters.Length + " expected";
			return false;
		}

		for (int i = 0; i < parameters.Length; i++)
		{
			if (i >= args.Count)
			{
				if (!parameters[i].IsOptional)
				{
					error = "Missing argument \"" + parameters[i].Name + "\"";
					return false;
				}
				values[i] = parameters[i].DefaultValue;
				continue;
			}

			Type type = parameters[i].ParameterType;
			string arg = args[i];
			try
			{
				// Booleans also accept "1" and "0", otherwise bool.Parse ignoring case; enums take
				// a name in any case or a number; the rest convert with the invariant culture, and
				// any exception becomes the error below.
				if (type == typeof(string))
					values[i] = arg;
				else if (type == typeof(bool))
					values[i] = arg == "1" || (arg != "0" && bool.Parse(arg));
				else if (type.IsEnum)
					values[i] = Enum.Parse(type, arg, true);
				else
					values[i] = Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				error = "Argument \"" + parameters[i].Name + "\" can't be read as " + type.Name + " from \"" + arg + "\"";
				return false;
			}
		}
		return true;
	}
}
