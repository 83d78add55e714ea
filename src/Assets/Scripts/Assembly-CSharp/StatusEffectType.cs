/*
 * Maps a status effect type to its display name, renaming DefensiveBubble to Shield.
 */
namespace Battle
{
	public static class StatusEffectTypeExtension
	{
		public static string ToName(this StatusEffectType type)
		{
			if (type == StatusEffectType.DefensiveBubble)
				return "Shield";
			else return type.ToString();
		}
	}
}
