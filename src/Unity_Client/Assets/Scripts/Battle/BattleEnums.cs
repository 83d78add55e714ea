/*
 * Enumerations used by battle visuals: avatar attachment points, damage kinds and effect movement
 * modes.
 */
namespace Battle
{
	public enum AvatarBindPoint
	{
		Head = 0,
		Centre = 1,
		Weapon = 2,
		Offhand = 3,
		Alt_BP_A = 4,
		Alt_BP_B = 5,
		Alt_BP_C = 6,
		BeneathSlot = 7,
		Shadow = 8,
	}

	/// <summary>
	/// Numbering starts at 1, so a default-initialised DamageType (0) matches no named member.
	/// </summary>
	public enum DamageType
	{
		Normal = 1,
		Fire = 2,
		Water = 3,
		Electric = 4,
		Ice = 5,
		Aether = 6,
		Venom = 7,
		Disease = 8,
		Piercing = 9,
		Blunt = 10,
		Cut = 11,
		Gas = 12,
		Light = 13,
		Dark = 14,
		Steam = 15,
		Radiation = 16,
		Stun = 17,
		Dizzy = 18,
		Emp = 19,
		Fogfire = 20,
		Oil = 21,
		Acid = 22,
		Sonic = 23,
	}

	public enum MoveType
	{
		MoveToEndPoint = 0,
		FollowSpawnPoint = 1,
		StayInWorldSpace = 2,
	}
}
