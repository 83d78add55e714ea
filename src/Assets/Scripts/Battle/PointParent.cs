/*
 * Nine values naming combatants, parties, exclusions or the world; implicit values 0 to 8.
 */
namespace Battle
{
	public enum PointParent
	{
		Self,
		Other,
		SelfParty,
		OtherParty,
		AllCombatants,
		AllOtherPartyExceptOther,
		AllSelfPartyExceptSelf,
		AllCombatantsExceptSelf,
		World
	}
}
