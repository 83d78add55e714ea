/*
 * Defines request priorities and request types. It maps each type to the settings Request and
 * RequestQueue read: priority level, cancel mode, bundle decompression thread priority, retry
 * count and per-priority slot caps.
 */
using UnityEngine;

namespace Requests
{
	/// <summary>
	/// The integer values carry the ordering: the queue compares priorities with &lt; and walks
	/// them from 5 down to 1, so any new level must be numbered by rank.
	/// </summary>
	public enum RequestPriority : int
	{
		Background = 1, // tutorial preload
		Default = 2,
		MusicStream = 3, // music stream
		High = 4,
		Highest = 5,
	}

	public enum RequestType : int
	{
		ContentUpdate, // content update

		DefaultHighest,
		Default,

		SoundEffectBundleDefault, // sfx
		SoundEffectBundleCritical, // sfx critical
		SoundEffectBundleAsync, // sfx async

		MusicPreloadCritical, // music preload
		MusicPreload, // music preload
		RoomMusicStream,
		RoomMusicStreamForget,

		NPCAvatarBundle, // static avatar
		NPCAvatarBundlePreload, // static avatar

		PCAvatarBundle, // user avatar
		PCAvatarBundleAsync, // user avatar async

		HoldingItemBundle,

		RoomBundle, // room and all its loadables
		RoomBundlePreload, // room preload

		RoomPropBundle, // room prop
		
		QuestPropBundle,

		UITextureBundleDefault,
		UITextureBundleCritical,

		BattleEffectBundle,
		BattleStatusEffectBundle, // used for status effect in the status panel

		ResistanceAcademyActivityBundle,
	}

	public static class RequestExtensionMethods
	{
		/// <summary>
		/// Only uncached requests use this, since Request.UpdateType forces cached ones to Highest;
		/// unlisted types fall back to Default.
		/// </summary>
		public static RequestPriority ToPriorityLevel(this RequestType type)
		{
			switch (type)
			{
				// resources, bundles, textures
				case RequestType.ContentUpdate:
				case RequestType.DefaultHighest:
				case RequestType.Default:
				case RequestType.MusicPreloadCritical:
				case RequestType.RoomMusicStream:
				case RequestType.SoundEffectBundleDefault:
				case RequestType.SoundEffectBundleCritical:
				case RequestType.NPCAvatarBundle:
				case RequestType.PCAvatarBundle:
				case RequestType.HoldingItemBundle:
				case RequestType.RoomBundle:
				case RequestType.RoomPropBundle:
				case RequestType.QuestPropBundle:
				case RequestType.UITextureBundleDefault:
				case RequestType.UITextureBundleCritical:
				case RequestType.BattleEffectBundle:
				case RequestType.BattleStatusEffectBundle:
				case RequestType.ResistanceAcademyActivityBundle:
					return RequestPriority.Highest;

				case RequestType.SoundEffectBundleAsync:
				case RequestType.NPCAvatarBundlePreload:
					return RequestPriority.Default;

				case RequestType.RoomMusicStreamForget:
					return RequestPriority.MusicStream;

				case RequestType.RoomBundlePreload:
				case RequestType.MusicPreload:
					return RequestPriority.Background;

				case RequestType.PCAvatarBundleAsync:
					return RequestPriority.Default;
			}
			return RequestPriority.Default;
		}

		/// <summary>
		/// Only the two async types return false; every other type can block.
		/// </summary>
		public static bool CanBeBlocking(this RequestType type)
		{
			if (type == RequestType.SoundEffectBundleAsync || type == RequestType.PCAvatarBundleAsync)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Every type mapped to Highest is NeverCancel, and of the rest only RoomMusicStreamForget
		/// gets CancelAndForget. Priority-driven cancellation in the queue therefore only ever
		/// touches that type.
		/// </summary>
		public static RequestCancelMode ToCancelMode(this RequestType type)
		{
			RequestPriority priority = ToPriorityLevel(type);
			if (priority == RequestPriority.Highest)
			{
				return RequestCancelMode.NeverCancel;
			}

			switch (type)
			{
				case RequestType.RoomMusicStream:
					return RequestCancelMode.NeverCancel;

				case RequestType.RoomMusicStreamForget:
					return RequestCancelMode.CancelAndForget;
			}
			return RequestCancelMode.NeverCancel;
		}

		public static ThreadPriority ToBundleDecompressionThreadPriority(this RequestType type)
		{
			if (type == RequestType.RoomBundle || type == RequestType.RoomPropBundle)
			{
				return ThreadPriority.High;
			}
			return ThreadPriority.Normal;
		}

		/// <summary>
		/// ContentUpdate gets 6 retries, or 7 attempts, whatever its priority. Background gets
		/// none, and MusicStream falls to the default of 2.
		/// </summary>
		public static int NumRetryAttempts(this RequestPriority priority, RequestType type)
		{
			if (type == RequestType.ContentUpdate)
			{
				return 6;
			}

			switch (priority)
			{
				case RequestPriority.Highest:
				case RequestPriority.High:
					return 3;
				case RequestPriority.Default:
					return 2;
				case RequestPriority.Background:
					return 0;
			}
			return 2;
		}

		/// <summary>
		/// 0 means unlimited, which covers Highest and High; RequestQueue enforces a cap only when
		/// the value is positive.
		/// </summary>
		public static int MaxSlots(this RequestPriority priority)
		{
			switch (priority)
			{
				case RequestPriority.MusicStream:
					return 1;
				case RequestPriority.Background:
					return 2;
				case RequestPriority.Default:
					return 3;
			}
			return 0;
		}
	}
}
