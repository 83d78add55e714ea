/*
 * Moves the player into an explorable room. ChangeRoom makes the server-side switch through
 * GameCore. LoadCoroutine then fetches the room bundle and the room config at the same time, loads
 * the scene additively, attaches ExplorableRoomLogic to its "Level" root and runs that logic's
 * initialisation. Progress fills in bands: the download maps to 0–0.8 and the initialisation to
 * 0.8–0.95. Any failure sets IsOk to false and ends the coroutine. A successful entry records
 * tracking events, plus a one-time event per config key.
 */
using Bundles;
using Sfs2X.Entities;
using System.Collections;
using System.Linq;
using Tracking;
using UnityEngine;

namespace Transition
{
	public class ExplorableRoomTransition : BaseTransition
	{
		/// <summary>
		/// Progress band edges: the download ends at 0.8 and the room initialisation ends at 0.95.
		/// </summary>
		private const float RoomDownloadProgress = 0.8f;
		private const float RoomInitProgress = 0.95f;
		private const float WaitForMusicProgress = 1.0f;

		private ExplorableRoomTransitionData data;
		private BundleKey bundleKey;

		/// <summary>
		/// Room Key
		/// </summary>
		public override string RoomKey { get { return data.RoomKey; } }
		public ExplorableRoomTransitionData Data { get { return data; } }

		public ExplorableRoomTransition(ExplorableRoomTransitionData data)
		{
			this.data = data;
			// The bundle key is derived once, from RoomKey, not from ServerRoomName or
			// RoomConfigKey.
			bundleKey = RoomDefinition.CreateExplorableBundleKey(this.data.RoomKey);
		}

		public override BundleKey ToBundleKey()
		{
			return bundleKey;
		}

		public override void ChangeRoom(System.Action<bool> onFinish)
		{
			base.ChangeRoom(onFinish);

			Room lastRoom = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom;
			// Leaving a battle only leaves the last entered room and reports success without
			// joining ServerRoomName.
			if (data.IsLeavingBattleRoom && lastRoom != null && lastRoom.Name != data.ServerRoomName) // let's play it safe
			{
				// we are now leaving the battle room
				Singleton<GameCore>.Instance.SendIsBattling(false);

				Singleton<GameCore>.Instance.LeaveRoomRequest(LeaveRoomMode.LeaveLastEnteredRoom, () => onFinish(true));
				return;
			}

			// On a successful join, every room except the newly entered one is left before success
			// is reported; a failed join reports false.
			Singleton<GameCore>.Instance.ChangeRoomRequest(
				data.ServerRoomName,
				() => Singleton<GameCore>.Instance.LeaveRoomRequest(LeaveRoomMode.LeaveAllButLastEnteredRoom, () => onFinish(true)),
				() => onFinish(false),
				data.IsInstance);
		}

		/// <summary>
		/// Gives onComplete null when LoadRoom refuses to start, otherwise the loader once IsLoaded
		/// turns true.
		/// </summary>
		IEnumerator LoadConfigAndPreloadPropsCoroutine(System.Action<ExplorableRoomLoader> onComplete)
		{
			var configLoader = new ExplorableRoomLoader(() => Singleton<GameCore>.Instance.SmartFox);
			// The array is sized from Count and filled in enumeration order with each active
			// quest's key.
			string[] activeQuests = new string[QuestSystem.QuestManager.Instance.activeQuests.Count];
			int index = 0;
			foreach (var quest in QuestSystem.QuestManager.Instance.activeQuests)
				activeQuests[index++] = quest.key;
			if (!configLoader.LoadRoom(data.ServerRoomName, data.RoomConfigKey, activeQuests))
			{
				if (onComplete != null)
					onComplete(null);

				yield break;
			}

			while (!configLoader.IsLoaded)
				yield return null;

			if (onComplete != null)
				onComplete(configLoader);
		}

		public override IEnumerator LoadCoroutine()
		{
			Singleton<GameCore>.Instance.SendIsSpawnPointSet(false);

			ExplorableRoomLoader configLoader = null;

			Log.TrackInfo("ExplorableTransition", "Downloading scene and config");

			// The bundle download starts first so that it runs alongside the config coroutine
			// launched below.
			BundleManager.Instance.StartDownload(bundleKey, Requests.RequestType.RoomBundle, true, false);

			bool waiting = true;
			// The coroutine runs on GameCore and reports through the callback; the waiting flag is
			// how this coroutine learns it has finished.
			Singleton<GameCore>.Instance.StartCoroutine(LoadConfigAndPreloadPropsCoroutine((l) =>
				{
					configLoader = l;
					waiting = false;
				}));

			while (!BundleManager.Instance.IsAssetDownloaded(bundleKey))
			{
				// For example, half the bundle downloaded gives 0.5 * 0.8 = 0.4.
				Progress = BundleManager.Instance.GetDownloadProgress(bundleKey) * RoomDownloadProgress;
				yield return null;
			}

			Log.TrackInfo("ExplorableTransition", "Finished downloading scene");

			// The config may finish after the bundle, so its callback is awaited here.
			while (waiting)
				yield return null;

			if (configLoader == null)
			{
				IsOk = false;
				yield break;
			}

			Log.TrackInfo("ExplorableTransition", "Finished downloading config");
			Progress = RoomDownloadProgress;

			Log.TrackInfo("ExplorableTransition", "Initialising scene");

			ExplorableRoomLogic roomLogic = null;
			RoomDefinition roomDefinition = null;

			AssetBundle fromBundle;
			SceneReference sceneReference = BundleManager.Instance.GetSingleAsset<SceneReference>(bundleKey, out fromBundle);
			var sceneName = sceneReference.sceneName;
			Debug.LogWarning("Scene name: " + sceneName);
			// Additive mode keeps the scenes that are already loaded.
			AsyncOperation asyncLoadLevel = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
			while (!asyncLoadLevel.isDone)
				yield return null;

			yield return new WaitForEndOfFrame();

			try
			{
				var newScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName);

				// First throws when no root object is named "Level", and a missing RoomDefinition
				// fails at AddComponent; the catch below turns both into IsOk = false.
				var level = newScene.GetRootGameObjects().First(rootObject => rootObject.name == "Level");
				roomDefinition = level.GetComponent<RoomDefinition>();
				roomLogic = roomDefinition.gameObject.AddComponent<ExplorableRoomLogic>();

				Singleton<GameCore>.Instance.SetCurrentRoomObject(roomLogic);
			}
			catch (System.Exception e)
			{
				Debug.LogError(e);

				IsOk = false;
			}

			if (!IsOk)
				yield break;

			// Maps init progress p (0–1) into 0.8–0.95; for example, p = 0.5 gives 0.8 + 0.5 *
			// 0.15 = 0.875.
			var initCoroutine = roomLogic.InitialiseCoroutine(data, configLoader, roomDefinition, (p) => Progress = RoomDownloadProgress + p * (RoomInitProgress - RoomDownloadProgress));
			// The nested iterator is stepped by hand so that each value it yields passes straight
			// to this coroutine's runner.
			while (initCoroutine.MoveNext())
				yield return initCoroutine.Current;

			Progress = RoomInitProgress;

			if (!roomLogic.IsReady)
			{
				Debug.LogError("[ExplorableTransition] Room Logic is still not ready, breaking out of transition");

				IsOk = false;
				yield break;
			}

			yield return null;

			var eventName = "ExplorableRoomEnter";
			var eventParams = new Plist
			{
				{ "key", data.RoomKey }
			};
			Log.TrackEvent(eventName, eventParams);
			Singleton<TrackingManager>.Instance.OnActivity(ActivityType.ExplorableRoomEnter);

			// The PlayerPrefs flag is keyed by RoomConfigKey, so the event fires only on the first
			// entry for each config key in local storage.
			if (!HasEverEnteredRoom(data.RoomConfigKey))
			{
				Log.TrackGA("ExplorableRoom:EnteredEver:" + data.RoomConfigKey);
				PlayerPrefs.SetInt("Analytics.HasEnteredRoom." + data.RoomConfigKey, 1);
			}
		}

		public static bool HasEverEnteredRoom(string roomConfigKey)
		{
			// A missing key reads as the default 0, meaning never entered.
			return PlayerPrefs.GetInt("Analytics.HasEnteredRoom." + roomConfigKey, 0) != 0;
		}
	}
}
