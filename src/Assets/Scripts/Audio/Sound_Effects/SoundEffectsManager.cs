/*
 * Loads sound-effect bundles on demand and plays, stops and adjusts their Master Audio sound
 * groups by group name. A request goes through E_AddToSoundEffectsPool, which records the key in a
 * loading list and runs LoadAudioBundle. LoadAudioBundle downloads the bundle and parents its
 * DynamicSoundGroupCreator under a shared object. A key then moves into soundEffectsPool. Play
 * calls go through TryPlaySound, which refuses keys that are neither pooled nor loading and
 * otherwise waits for the group to exist. Footstep and item helpers only turn enum values or item
 * definitions into group names.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using Bundles;

/// <summary>
/// Plays sounds using the SoundGroup functionality in Master Audio
/// </summary>
public class SoundEffectsManager : MonoBehaviour {
	#region FootSteps
	public enum FootStepFoot { Left, Right }

	// Suffixed with zero to provide safety if the enum value ends up being stored.
	public enum FootStepSoundType {
		blank = 0,
		Gravel = 1,
		Grass = 2,
		Sand = 3,
		Tiles = 4,
		Boards = 5,
		MetalHeavy = 6,
		MetalSheet = 7,
		Water = 8,
		Snow = 9,
		Ice = 10,

		BattleGravel=101,
		BattleSand=103,
		BattleTiles=104,
		BattleBoards=105,
		BattleMetalHeavy=106,
		BattleWater=108,
		BattleSnow=109,
	}

	#region StringConstants
	private const string GravelLeft = "SND_General_Player_Footsteps_Gravel_Left";
	private const string GravelRight = "SND_General_Player_Footsteps_Gravel_Right";
	private const string GrassLeft = "SND_General_Player_Footsteps_Grass_Left";
	private const string GrassRight = "SND_General_Player_Footsteps_Grass_Right";
	private const string SandLeft = "SND_General_Player_Footsteps_Sand_Left";
	private const string SandRight = "SND_General_Player_Footsteps_Sand_Right";
	private const string TilesLeft = "SND_General_Player_Footsteps_Tiles_Left";
	private const string TilesRight = "SND_General_Player_Footsteps_Tiles_Right";
	private const string BoardsLeft = "SND_General_Player_Footsteps_Boards_Left";
	private const string BoardsRight = "SND_General_Player_Footsteps_Boards_Right";
	private const string MetalHeavyLeft = "SND_General_Player_Footsteps_MetalHeavy_Left";
	private const string MetalHeavyRight = "SND_General_Player_Footsteps_MetalHeavy_Right";
	private const string MetalSheetLeft = "SND_General_Player_Footsteps_MetalSheet_Left";
	private const string MetalSheetRight = "SND_General_Player_Footsteps_MetalSheet_Right";
	private const string WaterLeft = "SND_General_Player_Footsteps_Water_Left";
	private const string WaterRight = "SND_General_Player_Footsteps_Water_Right";
	private const string SnowLeft = "SND_General_Player_Footsteps_Snow_Left";
	private const string SnowRight = "SND_General_Player_Footsteps_Snow_Right";
	private const string IceLeft = "SND_General_Player_Footsteps_Ice_Left";
	private const string IceRight = "SND_General_Player_Footsteps_Ice_Right";

	private const string BattleGravel = "SND_Battle_Player_Footsteps_Gravel";
	private const string BattleSand = "SND_Battle_Player_Footsteps_Sand";
	private const string BattleTiles = "SND_Battle_Player_Footsteps_Tiles";
	private const string BattleBoards = "SND_Battle_Player_Footsteps_Boards";
	private const string BattleMetalHeavy = "SND_Battle_Player_Footsteps_MetalHeavy";
	private const string BattleWater = "SND_Battle_Player_Footsteps_Water";
	private const string BattleSnow = "SND_Battle_Player_Footsteps_Snow";

	#endregion


	FootStepSoundType defaultFootStepSoundType = FootStepSoundType.Gravel;

	public void SetDefaultFootstepSound(FootStepSoundType type)
	{
		defaultFootStepSoundType = type;
	}

	public void PlayFootStepSound(Transform trans, FootStepSoundType type, FootStepFoot foot)
	{
		// A blank type falls back to the default set by SetDefaultFootstepSound, which starts as
		// Gravel.
		string footstepType = GetFootStepSound(type == FootStepSoundType.blank ? defaultFootStepSoundType : type, foot);

		// Plays only when the group already exists, so footsteps requested before their bundle has
		// finished loading are silently dropped. The sound must also have been requested through
		// LoadFootStepSounds, or TryPlaySound logs an error.
		if (MasterAudio.SoundGroupExists(footstepType))
		{
			float volPercentage = 1;

			PlaySound(footstepType, trans, volPercentage);
		}
	}


	/// <summary>
	/// Both feet are queued. For battle types both feet map to the same key, and the second request
	/// stops at the already-loading check. This works because the first coroutine adds the key to
	/// the loading list before its first yield.
	/// </summary>
	public void LoadFootStepSounds(FootStepSoundType type, Requests.RequestType requestType = Requests.RequestType.SoundEffectBundleDefault)
	{
		if (type != FootStepSoundType.blank)
		{
			AddToSoundEffectsPool(GetFootStepSound(type, FootStepFoot.Left), requestType);
			AddToSoundEffectsPool(GetFootStepSound(type, FootStepFoot.Right), requestType);
		}
	}

	/// <summary>
	/// Surface types choose a left or right group by foot. Battle types use one group for both
	/// feet. Blank and any unlisted value give an empty string, which the pool loader ignores.
	/// </summary>
	string GetFootStepSound(FootStepSoundType type, FootStepFoot foot)
	{
		switch (type)
		{
			case FootStepSoundType.Gravel:
				return foot == FootStepFoot.Left ? GravelLeft : GravelRight;
			case FootStepSoundType.Grass:
				return foot == FootStepFoot.Left ? GrassLeft : GrassRight;
			case FootStepSoundType.Sand:
				return foot == FootStepFoot.Left ? SandLeft : SandRight;
			case FootStepSoundType.Tiles:
				return foot == FootStepFoot.Left ? TilesLeft : TilesRight;
			case FootStepSoundType.Boards:
				return foot == FootStepFoot.Left ? BoardsLeft : BoardsRight;
			case FootStepSoundType.MetalHeavy:
				return foot == FootStepFoot.Left ? MetalHeavyLeft : MetalHeavyRight;
			case FootStepSoundType.MetalSheet:
				return foot == FootStepFoot.Left ? MetalSheetLeft : MetalSheetRight;
			case FootStepSoundType.Water:
				return foot == FootStepFoot.Left ? WaterLeft : WaterRight;
			case FootStepSoundType.Snow:
				return foot == FootStepFoot.Left ? SnowLeft : SnowRight;
			case FootStepSoundType.Ice:
				return foot == FootStepFoot.Left ? IceLeft : IceRight;

			case FootStepSoundType.BattleGravel:
				return BattleGravel;
			case FootStepSoundType.BattleSand:
				return BattleSand;
			case FootStepSoundType.BattleTiles:
				return BattleTiles;
			case FootStepSoundType.BattleBoards:
				return BattleBoards;
			case FootStepSoundType.BattleMetalHeavy:
				return BattleMetalHeavy;
			case FootStepSoundType.BattleWater:
				return BattleWater;
			case FootStepSoundType.BattleSnow:
				return BattleSnow;

			case FootStepSoundType.blank:
			default:
				return "";
		}
	}
	#endregion

	#region Item Sound Effect Retrieval

	/// <summary>
	/// Unknown clothing subcategories fall back to the general clothing sound. Pistol, Rifle and
	/// Gauntlet share the rifle sound. Other weapon subcategories and all other categories return
	/// an empty string.
	/// </summary>
	public string GetDefaultItemSound(Item.ItemDefn defn)
	{
		switch (defn.category)
		{
			case Item.ItemCategory.Clothes:
				switch (defn.subCategory)
				{
					case "Body":
						return "SND_Item_Clothing";
					case "Hat":
						return "SND_Item_Hat";
					case "Mask":
						return "SND_Item_Mask";
					default:
						return "SND_Item_Clothing";
				}
			case Item.ItemCategory.DyePack:
				return "SND_Item_Dye";

			case Item.ItemCategory.Weapon:
				switch (defn.subCategory)
				{
					case "Dueling":
						return "SND_Item_Weapon_Dueling";
					case "Hammer":
						return "SND_Item_Weapon_Hammer";
					case "Pistol":
					case "Rifle":
					case "Gauntlet":
						return "SND_Item_Weapon_Rifle";
					default:
						return "";
				}
			default:
				return "";
		}
	}


	#endregion

	#region AudioPoolHandling

	/// Track all preloaded sounds for reference so multiple copies of the same audio group aren't preloaded in multiple different sound
	/// The key is the SoundGroup name of the sound - we use this as we can compare it to the passed in sType string for sound calls
	private Dictionary<string, SoundEffect> soundEffectsPool = new Dictionary<string, SoundEffect>();
	/// <summary>
	/// Keys whose load coroutine is running. Each key is removed when its coroutine ends, whether
	/// the load succeeded or failed.
	/// </summary>
	List<string> loadingSoundEffects = new List<string>();

	/// <summary>
	/// Only fully loaded keys count here; keys that are still loading return false.
	/// </summary>
	public bool ExistsInSoundEffectsPool(string soundKey)
	{
		if (!string.IsNullOrEmpty(soundKey) && soundEffectsPool.ContainsKey(soundKey))
		{
			return true;
		}

		return false;
	}

	public bool IsInProcessOfBeingLoaded(string soundKey)
	{
		if(loadingSoundEffects.Contains(soundKey))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Found by name or created lazily in LoadAudioBundle; every loaded sound group creator is
	/// parented under it.
	/// </summary>
	GameObject audioGroupParentGameObject;

	public void AddToSoundEffectsPool(string soundKey, Requests.RequestType type = Requests.RequestType.SoundEffectBundleDefault)
	{
		// Returns at once; the download continues over later frames.
		StartCoroutine(E_AddToSoundEffectsPool(soundKey, type));
	}

	public void AddListToSoundEffectsPool(List<string> soundKeyList, Requests.RequestType type = Requests.RequestType.SoundEffectBundleDefault)
	{
		foreach(var soundKey in soundKeyList)
		{
			StartCoroutine(E_AddToSoundEffectsPool(soundKey, type));
		}
	}

	///The key is the SoundGroup name of the sound - we use this as we can compare it to the passed in sType string for sound calls
	private IEnumerator E_AddToSoundEffectsPool(string soundKey, Requests.RequestType type)
	{
		if (string.IsNullOrEmpty(soundKey))
			yield break;

		// Duplicate requests are dropped, whether the key is already pooled or still in flight.
		if (soundEffectsPool.ContainsKey(soundKey))
			yield break;

		// Already loading.
		if (loadingSoundEffects.Contains(soundKey))
			yield break;

		// Added before the first yield, so any request for the same key made later in the same
		// frame sees it and stops.
		loadingSoundEffects.Add(soundKey);

		var newSoundEffect = new SoundEffect(soundKey);

		// Waits until LoadAudioBundle has finished downloading the bundle or has given up.
		yield return StartCoroutine(LoadAudioBundle(soundKey, type));

		// Success depends only on whether the bundle is now downloaded.
		if (Bundles.BundleManager.Instance.IsAssetDownloaded(AudioService.CreateSFXBundleKey(soundKey)))
		{
			newSoundEffect.loadState = SoundEffect.SoundLoadState.Loaded;
			soundEffectsPool.Add(soundKey, newSoundEffect);
		}
		else  // Sound effect didn't exist in bundles.
		{
			AudioService.Instance.DebugAudioError("Sound effect bundle " + soundKey + " failed to load.");
		}

		// Removed in both branches, so a key that failed can be requested again later.
		loadingSoundEffects.Remove(soundKey);
	}

	/// <summary>
	/// Only forgets which keys were pooled, so later requests download them again. The loading list
	/// is left as it is.
	/// </summary>
	public void ClearPool()
	{
		soundEffectsPool.Clear();
	}
	#endregion

	/// <summary>
	/// If the bundle is already downloaded this runs without yielding. In that case the whole add
	/// completes in the calling frame.
	/// </summary>
	IEnumerator LoadAudioBundle(string soundKey, Requests.RequestType type)
	{
		if(audioGroupParentGameObject == null)
		{
			audioGroupParentGameObject = GameObject.Find("DynamicAudioGroups");
			if(audioGroupParentGameObject == null)
			{
				audioGroupParentGameObject = new GameObject("DynamicAudioGroups");
			}
		}

		var soundBundleKey = AudioService.CreateSFXBundleKey(soundKey);
		if (BundleManager.Instance.IsAssetDownloaded(soundBundleKey) == false)
		{
			// If the download cannot be started, any existing pool entry for the key is marked
			// Failed and loading stops.
			if (BundleManager.Instance.StartDownload(soundBundleKey, type) == false)
			{
				if (ExistsInSoundEffectsPool(soundKey))
				{
					soundEffectsPool[soundKey].loadState = SoundEffect.SoundLoadState.Failed;
				}

				yield break;
			}

			// Polls once per frame with no time limit until the bundle reports it is downloaded.
			while (BundleManager.Instance.IsAssetDownloaded(soundBundleKey) == false)
			{
				yield return null;
			}
		}
		
		var asset = BundleManager.Instance.GetSingleAsset<DynamicSoundGroupCreator>(soundBundleKey);
		// Unity's bool conversion also treats destroyed objects as missing.
		if (!asset || !audioGroupParentGameObject)
		{
			AudioService.Instance.DebugAudioError("Failed to load sound effect " + soundKey);
			yield break;
		}

		asset.transform.parent = audioGroupParentGameObject.transform;
	}

	/// <summary>
	/// The sound must already be pooled or loading; use RequestAndPlaySound to load it on demand.
	/// </summary>
	public void PlaySound(string sType, Transform sourceTrans, float volumePercentage = 1, float playTimeout = 0, bool syncStartPoint = true)
	{
		StartCoroutine(TryPlaySound(sType, sourceTrans, volumePercentage, playTimeout, syncStartPoint));
	}

	public void StopSoundOnTransform(string sType, Transform sourceTrans, float delay = 0)
	{
		// A positive delay defers the stop to a coroutine. Only instances of this group playing on
		// the given transform are stopped.
		if(delay > 0)
		{
			StartCoroutine(StopSoundOnTransformCoroutine(sType, sourceTrans, delay));
			return;
		}
		if (MasterAudio.Instance != null)
		{
			MasterAudio.StopSoundGroupOfTransform(sourceTrans, sType);
		}
	}

	IEnumerator StopSoundOnTransformCoroutine(string sType, Transform sourceTrans, float delay)
	{
		yield return new WaitForSeconds(delay);
		if (MasterAudio.Instance != null)
		{
			MasterAudio.StopSoundGroupOfTransform(sourceTrans, sType);
		}
	}

	public void StopAllOfSound(string sType)
	{
		MasterAudio.StopAllOfSound(sType);
	}
	
	public void RequestAndPlaySound(string sType, Transform sourceTrans, float volumePercentage = 1, float delay = 0, float playTimeout = 0, bool syncStartPoint = true)
	{
		StartCoroutine(RequestAndPlaySoundCoroutine(sType, sourceTrans, volumePercentage, delay, playTimeout, syncStartPoint));
	}

	IEnumerator RequestAndPlaySoundCoroutine(string sType, Transform sourceTrans, float volumePercentage, float delay, float playTimeout, bool syncStartPoint)
	{
		// The critical request type asks for a higher-priority download. Because the key goes into
		// the loading list at once, TryPlaySound later waits for it instead of cancelling.
		if (!IsInProcessOfBeingLoaded(sType) && !ExistsInSoundEffectsPool(sType))
		{
			// First add the sound effect.
			AddToSoundEffectsPool(sType, Requests.RequestType.SoundEffectBundleCritical);
		}

		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}

		StartCoroutine(TryPlaySound(sType, sourceTrans, volumePercentage, playTimeout, syncStartPoint));
	}

	IEnumerator TryPlaySound(string sType, Transform sourceTrans, float volumePercentage, float playTimeout, bool syncStartPoint)
	{
		// A key counts as playable while it is still loading, so playback can be requested before
		// the download ends.
		if (!IsInProcessOfBeingLoaded(sType) && !ExistsInSoundEffectsPool(sType))
		{
			AudioService.Instance.DebugAudioError("Tried to play sound effect " + sType + " but it had not been loaded. Cancelling.");
			yield break;
		}

		if (MasterAudio.SoundGroupExists(sType))
		{
			// The coroutine is started on the MasterAudio instance and waits until the sound has
			// finished.
			yield return MasterAudio.Instance.StartCoroutine(MasterAudio.PlaySound3DAtTransformAndWaitUntilFinished(sType, sourceTrans, volumePercentage));
		}
		else
		{
			// Real time is used, so the time scale has no effect on the measured load time.
			float timeStarted = Time.realtimeSinceStartup;
			while (!MasterAudio.SoundGroupExists(sType))
			{
				yield return 0;
			}

			float loadTime = Time.realtimeSinceStartup - timeStarted;
			// The timeout is only checked once the group exists, and zero disables it. Example:
			// with playTimeout 2 and a load of 3.5 s, nothing plays and an error is logged.
			if (playTimeout > 0 && loadTime >= playTimeout)
			{
				AudioService.Instance.DebugAudioError("Timed out while trying to play sound effect " + sType + " with specified timeout " + playTimeout + " seconds and loading taking " + loadTime + " seconds.");
				yield break;
			}

			// Skip ahead by the time spent loading.
			yield return StartCoroutine(
				MasterAudio.PlaySound3DAtTransformAndWaitUntilFinished(
					sType, 
					sourceTrans, 
					volumePercentage,
					null,
					syncStartPoint ? loadTime : 0));
		}
	}

	public void ChangeVolumeOfSound(string sType, float volume)
	{
		// The volume, pitch and mute calls need the key to be fully pooled. Calls made while it is
		// still loading log an error and do nothing.
		if (!ExistsInSoundEffectsPool(sType))
		{
			AudioService.Instance.DebugAudioError("Failed to change volume of sound effect " + sType + " as it didn't exist in the audio pool.");
			return;
		}

		MasterAudio.ChangeVariationVolume(sType, true, "", volume);
	}

	public void ChangePitchOfSound(string sType, float pitch)
	{
		if (!ExistsInSoundEffectsPool(sType))
		{
			AudioService.Instance.DebugAudioError("Failed to change pitch of sound effect " + sType + " as it didn't exist in the audio pool.");
			return;
		}

		MasterAudio.ChangeVariationPitch(sType, true, "", pitch);
	}

	public void MuteSound(string sType, bool mute = true)
	{
		if (!ExistsInSoundEffectsPool(sType))
		{
			AudioService.Instance.DebugAudioError("Failed to mute sound effect " + sType + " as it didn't exist in the audio pool.");
			return;
		}

		if (mute)
		{
			MasterAudio.MuteGroup(sType, true);
		}
		else
		{
			MasterAudio.UnmuteGroup(sType, true);
		}
	}
}
