/*
 * Moves the player into a battle room in two stages: ChangeRoom creates or joins the server-side
 * room, then LoadCoroutine downloads the room's scene bundle, loads its scene and hands the last
 * joined server room to BattleRoomLogic. BattleRoomLogic then either initialises the battle or
 * joins it. Both stages read the same BattleRoomTransitionData. If the create request takes its
 * fallback path, ChangeRoom rewrites the IsCreatingRoom flag, so the later load stage joins the
 * battle instead of initialising it. Progress runs from 0 to 0.5 during the download and from 0.5
 * to 0.95 during battle setup.
 */
using Battle;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Bundles;
using Map;

namespace Transition
{
    public struct BattleRoomTransitionData
    {
        public readonly string RoomKey;
        public readonly string ServerRoomName;
        public readonly MobData MobData;

        /// <summary>
        /// Unlike the other fields, this one is writable because ChangeRoom clears it when the
        /// create request falls back to joining.
        /// </summary>
        public bool IsCreatingRoom;

        public BattleRoomTransitionData(string roomKey, MobData mobData, bool isCreatingRoom, string serverRoomNameOverride = null)
        {
            RoomKey = roomKey;
            // A null or empty override falls back to the room key. For example, ("arena", mob,
            // true) gives ServerRoomName "arena", while the override "arena_7" is used as given.
            ServerRoomName = string.IsNullOrEmpty(serverRoomNameOverride) ? RoomKey : serverRoomNameOverride;
            MobData = mobData;
            IsCreatingRoom = isCreatingRoom;
        }
    }

    public class BattleRoomTransition : BaseTransition
    {
        private BattleRoomTransitionData data;
        private BundleKey bundleKey;

        public override string RoomKey { get { return data.RoomKey; } }

        public BattleRoomTransition(BattleRoomTransitionData data)
        {
            this.data = data;
            // The key is derived once here. It is reused for the download, and TransitionManager
            // reads it through ToBundleKey to check whether the bundle is cached.
            this.bundleKey = RoomDefinition.CreateBattleBundleKey(this.data.RoomKey);
        }

        public override BundleKey ToBundleKey()
        {
            return this.bundleKey;
        }

        public override void ChangeRoom(Action<bool> onFinish)
        {
            base.ChangeRoom(onFinish);

            GameCore.Instance.SendIsBattling(true);

            if (data.IsCreatingRoom)
            {
                // The settings are built here, before TransitionManager unloads the current scene,
                // so the explorable room's fog controller and last joined room are still
                // available.
                var roomSettings = DefaultBattleRoomSettings(data.ServerRoomName, data.MobData.Key, data.MobData.TypeKey, data.MobData.RoomKey);
                // The first callback reports success. The second callback joins the same server
                // room name instead of creating it.
                GameCore.Instance.CreateRoomRequest(roomSettings, () =>
                {
                    onFinish.Invoke(true);
                }, () =>
                {
                    // Clearing the flag on the stored data makes LoadCoroutine call JoinBattleRoom
                    // instead of InitialiseAndJoinBattleRoom.
                    data.IsCreatingRoom = false;
                    JoinRoom(onFinish);
                });
            }
            else
            {
                JoinRoom(onFinish);
            }
        }

        private const float RoomDownloadProgress = 0.5f;
        private const float RoomInitProgress = 0.95f;
        private const float WaitForMusicProgress = 1.00f;

        public override IEnumerator LoadCoroutine()
        {
            Log.TrackInfo("BattleTransition", "Downloading scene");
            BundleManager.Instance.StartDownload(bundleKey, Requests.RequestType.RoomBundle, true, false);
            while (!BundleManager.Instance.IsAssetDownloaded(bundleKey))
            {
                // Download progress fills only the first half of the bar. For example, 0.4
                // downloaded shows as 0.2.
                Progress = BundleManager.Instance.GetDownloadProgress(bundleKey) * RoomDownloadProgress;
                yield return null;
            }
            Progress = RoomDownloadProgress;

            Log.TrackInfo("BattleTransition", "Initialising scene");
            bool waiting = true;
            AssetBundle holdingBundle = null;
            SceneReference scene = BundleManager.Instance.GetSingleAsset<SceneReference>(bundleKey, out holdingBundle);
            string sceneName = scene.sceneName;
            AsyncOperation loadOp = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
            while (!loadOp.isDone)
            {
                yield return null;
            }

            yield return new WaitForEndOfFrame();

            try
            {
                Scene theScene = SceneManager.GetSceneByName(sceneName);
                // An exception here marks the transition as failed, but the coroutine still goes
                // on to look up the server room below.
                GameCore.Instance.SetCurrentRoomObject(BattleRoomLogic.Instance);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                IsOk = false;
            }


            // This reads back the server room joined by ChangeRoom. If there is none, the
            // transition fails and ends before battle setup.
            var smartFoxRoom = (SFSRoom)GameCore.Instance.SmartFox.LastJoinedRoom;


            if (smartFoxRoom == null)
            {
                Debug.LogError("[BattleTransition] Failed to get battle room name, last joined room is null");
                IsOk = false;
                yield break;
            }

            if (data.IsCreatingRoom)
            {
                Debug.Log("[BattleTransition] Creating battle room with data: " + data.MobData);
                // Setup progress p maps into 0.5..0.95. For example, p = 0.5 gives 0.5 + 0.5 ×
                // 0.45 = 0.725.
                BattleRoomLogic.Instance.InitialiseAndJoinBattleRoom(smartFoxRoom, data.MobData, r =>
                {
                    waiting = false;
                    IsOk = r;
                }, p => Progress = (RoomDownloadProgress + (p * (RoomInitProgress - RoomDownloadProgress))));
            }
            else
            {
                Debug.Log("[BattleTransition] Joining battle room with data: " + data.MobData);
                BattleRoomLogic.Instance.JoinBattleRoom(smartFoxRoom, data.MobData, r =>
                {
                    waiting = false;
                    IsOk = r;
                }, p => Progress = (RoomDownloadProgress + (p * (RoomInitProgress - RoomDownloadProgress))));
            }

            // Waits until the battle logic calls back. Its bool becomes IsOk, which
            // TransitionManager reads after this coroutine ends.
            while (waiting)
            {
                yield return null;
            }
            Progress = RoomInitProgress;

            yield return null;
        }

        private void JoinRoom(Action<bool> onFinish)
        {
            // Joins by ServerRoomName rather than RoomKey, so an override in the data is the name
            // the server sees. The two callbacks report success or failure to onFinish.
            GameCore.Instance.ChangeRoomRequest(data.ServerRoomName
            ,()=>
            {
                onFinish.Invoke(true);
            }
            ,()=>
            {
                onFinish.Invoke(false);
            }
            ,false);
        }

        /// <summary>
        /// Builds creation settings for a game room of at most 3 users that carries the mob keys
        /// and fog state. It dereferences ExplorableRoomLogic.instance, so the explorable scene
        /// must still be loaded when this runs.
        /// </summary>
        private static RoomSettings DefaultBattleRoomSettings(string roomKey, string mobKey, string mobTypeKey, string mobRoomKey)
        {
            var roomSettings = new RoomSettings(roomKey);
            roomSettings.MaxUsers = 3;
            roomSettings.MaxVariables = 20;
            roomSettings.Extension = new RoomExtension
            (
                "__lib__",
                "com.aetherlight.battle.BattleRoomExtension"
            );
            roomSettings.IsGame = true; // Hides it from the lobbies

            // The value -1 means no override. It is replaced only when the fog controller uses a
            // local override; for example, a local override at 0.3 sends both fogLevel and
            // fogLevelOverride as 0.3.
            float fogLevelOverride = -1.0f;
            if (ExplorableRoomLogic.instance.fogController.UsingLocalOverride)
            {
                fogLevelOverride = ExplorableRoomLogic.instance.fogController.fogLevel;
            }

            roomSettings.Variables = new List<RoomVariable>
            {
                new SFSRoomVariable("fogLevel", (double)ExplorableRoomLogic.instance.fogController.fogLevel),
                new SFSRoomVariable("fogLevelOverride", (double)fogLevelOverride),
                new SFSRoomVariable("mobKey", mobKey),
                new SFSRoomVariable("mobTypeKey", mobTypeKey),
                new SFSRoomVariable("mobRoomKey", mobRoomKey)
            };

            // LastJoinedRoom is still the room being left at this point, so its region variable,
            // when present, is copied onto the battle room.
            var regionVariable = GameCore.Instance.SmartFox.LastJoinedRoom == null ? null : GameCore.Instance.SmartFox.LastJoinedRoom.GetVariable("region");

            if (regionVariable != null)
            {
                roomSettings.Variables.Add(regionVariable);
            }

            return roomSettings;
        }
    }
}
