/*
 * Three world bind points in a battle, with implicit values 0 to 2.
 */
namespace Battle
{
	public enum WorldBindPoint
	{
		BattleCentre,
		BehindAllies,
		BehindEnemies
	}
}
