// The game's item colour helpers: an item's primary and secondary colours are the "clr1"/"clr2" attributes (Color.ToString text,
// "RGBA(r, g, b, a)") of the user item's details (dyed) or of its definition's details; dye packs carry theirs the same way.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Item;
using UnityEngine;

public static class ColorHelper
{
	private static readonly Regex NumberPattern = new Regex(@"-?\d+(\.\d+)?([eE][-+]?\d+)?");

	/// <summary>
	/// True only when the user item's own details or its definition's details hold both colour
	/// attributes in a parseable form. One colour alone does not count.
	/// </summary>
	public static bool CheckIfItemHasColor(UserItem item)
	{
		return item != null && (ReadColors(item.Details) != null || ReadColors(DefinitionDetails(item)) != null);
	}

	public static List<Color> GetColorFromUserItem(UserItem item)
	{
		// The user item's dyed colours win over the definition's. GetColorFromItemDefn tries the
		// same two sources in the opposite order, and both fall back to two whites.
		return item == null ? Fallback() : ReadColors(item.Details) ?? ReadColors(DefinitionDetails(item)) ?? Fallback();
	}

	public static List<Color> GetColorFromItemDefn(UserItem item)
	{
		return item == null ? Fallback() : ReadColors(DefinitionDetails(item)) ?? ReadColors(item.Details) ?? Fallback();
	}

	// The colours a dye pack sprays.
	public static List<Color> ItemToColor(UserItem dyePack)
	{
		return GetColorFromItemDefn(dyePack);
	}

	public static Color ProvideColorThemeForCraftingPage(PageTypeUtil.CraftingPageType type)
	{
		switch (type)
		{
			case PageTypeUtil.CraftingPageType.Clothes: return new Color(0.25f, 0.45f, 0.75f);
			case PageTypeUtil.CraftingPageType.SpecialClothes: return new Color(0.55f, 0.3f, 0.7f);
			case PageTypeUtil.CraftingPageType.Weapons: return new Color(0.7f, 0.25f, 0.2f);
			case PageTypeUtil.CraftingPageType.GreatEngineer: return new Color(0.8f, 0.65f, 0.2f);
			default: return new Color(0.45f, 0.35f, 0.25f);
		}
	}

	private static XMLNode DefinitionDetails(UserItem item)
	{
		return item.defn != null ? item.defn.details : null;
	}

	private static List<Color> ReadColors(XMLNode details)
	{
		Color primary, secondary;
		// Both attributes must parse, or the whole node counts as colourless and the caller moves
		// on to its next source.
		if (details == null || !TryParseColor(details.GetAttribute(ItemDefn.ColorPrimaryName), out primary)
			|| !TryParseColor(details.GetAttribute(ItemDefn.ColorSecondaryName), out secondary))
			return null;
		return new List<Color> { primary, secondary };
	}

	private static bool TryParseColor(string text, out Color color)
	{
		color = Color.white;
		if (string.IsNullOrEmpty(text))
			return false;
		// Takes the first numbers in order, so "RGBA(0.500, 0.250, 1.000, 1.000)" gives r 0.5, g
		// 0.25, b 1, a 1. With only three numbers alpha stays 1, fewer than three fail, and any
		// beyond the fourth are ignored.
		MatchCollection numbers = NumberPattern.Matches(text);
		if (numbers.Count < 3)
			return false;
		float[] c = new float[4];
		c[3] = 1f;
		for (int i = 0; i < numbers.Count && i < 4; i++)
			c[i] = float.Parse(numbers[i].Value, CultureInfo.InvariantCulture);
		color = new Color(c[0], c[1], c[2], c[3]);
		return true;
	}

	private static List<Color> Fallback()
	{
		// A new list on each call, so a caller changing it affects no other caller.
		return new List<Color> { Color.white, Color.white };
	}
}
