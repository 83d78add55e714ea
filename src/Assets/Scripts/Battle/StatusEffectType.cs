/*
 * Status effects with explicit numeric values: three negative members sit apart, and the positive
 * run climbs without gaps from 1 to Custom at 29.
 */
namespace Battle
{
    public enum StatusEffectType
    {
		HasRage = -3,
        Armour = -2,
        Dodge = -1,
		
        /// <summary>
        /// No member holds zero, so a default StatusEffectType matches no named effect.
        /// </summary>
        Burning = 1,
        Stunned = 2,
        Frozen = 3,

        Leaking = 4,

        Wetness = 5,
        Confused = 6,
        DefensiveBubble = 7,
        Dizzy = 8,

        Shocked = 9,
        FogSick = 10,

        Rage = 11,

		Oily = 12,

        Empowered = 13,
        Stabilised = 14, 
		Focus = 15,


		Inferno = 16,
		SteamClean = 17,
		
		Revenge = 18,
        Unleash = 19,
        Rejuvenation = 20,
		Cold = 21,

		FogFire = 22,
		FogFireClean = 23,
		FogFireShield = 24,

		Resist = 25,
		SpotWeakness = 26,
        Maintenance = 27,
        Rally = 28,

		Custom = 29
	}
}
