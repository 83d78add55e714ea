// The game's enum helpers: the numeric value of an enum member named by a string.
using System;

public static class EnumExtensions
{
	// The value of enumType's member called name (case ignored), or -1 when there is none.
	public static int GetEnumValueForName(string name, Type enumType)
	{
		if (string.IsNullOrEmpty(name))
			return -1;
		foreach (string member in Enum.GetNames(enumType))
		{
			if (string.Equals(member, name.Trim(), StringComparison.OrdinalIgnoreCase))
				return Convert.ToInt32(Enum.Parse(enumType, member));
		}
		return -1;
	}
}
