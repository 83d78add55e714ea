/*
 * Tracked event kinds grouped by battle, room, walking, item, prop, crafting and wardrobe.
 */
namespace Tracking
{
	public enum ActivityType
	{
		BattleStart,
		BattleLose,
		BattleFlee,

		ExplorableRoomEnter,
		WalkDistance,

		ItemUse,
		ItemUseFail,
		ItemAcquire,

		PropUse,

		CraftingStart,
		ItemCraft,

		WardrobeStart,
		ItemEquip
	}
}
