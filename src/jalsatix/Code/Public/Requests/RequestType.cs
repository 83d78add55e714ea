/*
 * Request categories with explicit values: two special types sit below zero, and the asset types
 * run 1 to 21 without gaps.
 */
namespace Requests
{
	public enum RequestType
	{
		ContentUpdate = -2,
		DefaultHighest = -1,
		/// <summary>
		/// Default takes zero, so an unassigned RequestType reads as Default.
		/// </summary>
		Default = 0,
		MusicPreload = 1,
		MusicPreloadCritical = 2,
		RoomMusicStream = 3,
		RoomMusicStreamForget = 4,
		SoundEffectBundleDefault = 5,
		SoundEffectBundleCritical = 6,
		SoundEffectBundleAsync = 7,
		NPCAvatarBundle = 8,
		NPCAvatarBundlePreload = 9,
		PCAvatarBundle = 10,
		PCAvatarBundleAsync = 11,
		HoldingItemBundle = 12,
		RoomBundle = 13,
		RoomBundlePreload = 14,
		RoomPropBundle = 15,
		QuestPropBundle = 16,
		UITextureBundleDefault = 17,
		UITextureBundleCritical = 18,
		BattleEffectBundle = 19,
		BattleStatusEffectBundle = 20,
		ResistanceAcademyActivityBundle = 21
	}
}
