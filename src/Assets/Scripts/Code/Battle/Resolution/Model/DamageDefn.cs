/*
 * Holds a damage range and type, written as "min:max:type" by ToString and read back by
 * FromString. FromString falls back to a zero Normal damage on malformed input. A shared table
 * maps each damage type to a hex color string.
 */
using System.Collections.Generic;

namespace Battle
{
	public struct DamageDefn
	{
		public readonly int Min;
		public readonly int Max;
		public readonly DamageType Type;

		/// <summary>
		/// Static and shared by all instances; each value is six hex digits with no leading '#'.
		/// </summary>
		public static readonly Dictionary<DamageType, string> DamageTypeToColor = new Dictionary<DamageType, string>()
		{
			{DamageType.Normal,"b82603"},
			{DamageType.Fire,"d03f12"},
			{DamageType.Water,"1265d0"},
			{DamageType.Electric,"fffb64"},
			{DamageType.Ice,"6fe2de"},
			{DamageType.Aether,"636bff"},
			{DamageType.Venom,"318500"},
			{DamageType.Disease,"b8860b"},
			{DamageType.Piercing,"2f4f4f"},
			{DamageType.Blunt,"8b4513"},
			{DamageType.Cut,"8b0000"},
			{DamageType.Gas,"808000"},
			{DamageType.Light,"ffff00"},
			{DamageType.Dark,"202020"},
			{DamageType.Steam,"808080"},
			{DamageType.Radiation,"008000"},
			{DamageType.Stun,"0066cc"},
			{DamageType.Dizzy,"ffffcc"},
			{DamageType.Emp,"f0e68c"},
			{DamageType.Fogfire,"adff2f"},
			{DamageType.Oil,"494949"},
			{DamageType.Acid,"666633"},
			{DamageType.Sonic,"cccccc"},
		};

		public DamageDefn(int min, int max, DamageType type)
		{
			Min = min;
			Max = max;
			Type = type;
		}

		public override string ToString()
		{
			return string.Format("{0}:{1}:{2}", Min, Max, Type);
		}

		public static DamageDefn Default()
		{
			return new DamageDefn(0, 0, DamageType.Normal);
		}

		/// <summary>
		/// Example: "3:7:Fire" gives Min 3, Max 7 and Type Fire. Null or empty text, fewer than
		/// three parts, or a non-integer min or max each return Default(). Min is not required to
		/// be at most Max.
		/// </summary>
		public static DamageDefn FromString(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return Default();
			}

			// A limit of 3 keeps any further colons inside the type part, so "1:2:a:b" leaves a
			// type text of "a:b".
			string[] split = s.Split(new char[] { ':' }, 3);
			if (split == null || split.Length != 3)
			{
				return Default();
			}

			int min;
			if (!int.TryParse(split[0], out min))
			{
				return Default();
			}

			int max;
			if (!int.TryParse(split[1], out max))
			{
				return Default();
			}

			DamageType type = split[2].ParseEnum<DamageType>();

			return new DamageDefn(min, max, type);
		}
	}
}
