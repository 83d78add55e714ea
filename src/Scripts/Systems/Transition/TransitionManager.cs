/*
 * Runs every room change behind a full-screen loading overlay. The static entry points create an
 * overlay instance and pick a progress UI when the target bundle is not cached. They then start
 * one coroutine chain: fade in and lock the room, let the transition change the server room,
 * unload the current scene and bundles, step the transition's own load coroutine while watching
 * for stalls, and finally fade out, unlock and destroy the overlay. Because the overlay object is
 * rebuilt for each transition, the return data, the current explorable data and the one-shot
 * explorable-entry event are kept in statics. A failure stops the chain and shows either a
 * return-or-quit prompt or a network error panel offering retry or quit.
 */
using Bundles;
using Map;
using Requests;
using Sfs2X.Entities;
using Sfs2X.Requests;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Transition
{
    public class TransitionManager : MonoBehaviour
    {
        /// <summary>
        /// Set in EnterCoroutine and cleared in ExitCoroutine. While it is set, GoToBattleRoom and
        /// ReturnToPreviousExplorableRoom do nothing, while GoToExplorableRoom and GoToLoginScene
        /// restart loading on the live instance.
        /// </summary>
        public static bool IsTransitioning { get; private set; }

        // Used when transitioning from a room into the explorable room, when what to do after is unclear
        public static ExplorableRoomTransitionData ExplorableReturnData { get; private set; }

        // Used when a room knows it should simply return to the room it came from, not a specific different one
        public static ExplorableRoomTransitionData CurrentExplorableData { get; private set; }

        /// <summary>
        /// Subscribers are called once with CurrentExplorableData when a transition exits, and then
        /// cleared. Nothing fires while that data is null.
        /// </summary>
        public static ISubscribableGameEvent<ExplorableRoomTransitionData> OnNextEnterExplorableRoom { get { return onNextEnterExplorableRoom; } }

        /// <summary>
        /// Limit in seconds, counted from the ChangeRoom call, for both the server room change and
        /// GameCore readiness.
        /// </summary>
        [SerializeField] float secondsToChangeRoomBeforeTimeout = 8.0f;
        /// <summary>
        /// Limit in seconds for progress to stay unchanged in LoadNextCoroutine before the error
        /// flow starts.
        /// </summary>
        [SerializeField] float secondsOfNoProgressBeforeTimeout = 12.0f;
        /// <summary>
        /// Applied with opposite signs to the two cogs in StartLoading, so they turn against each
        /// other.
        /// </summary>
        [SerializeField] float cogSpinRate = -1f;

        

        

        //----------------------------------------
        // Inspector structure:
        //   Panel - Fills screen to hide actual rendered scene.
        //     Tip
        //     Cogs - Left
        //     Cogs - Right
        //     Loading % Text
        //
        [SerializeField] GameObject parentObj;
        [SerializeField] UIPanel panel;
        [SerializeField] UITweener fadeTween;
        [SerializeField] GameObject visualsContainer;
        [SerializeField] UILabel tipLabel;
        [SerializeField] UILabel roomLabel;
        [SerializeField] Spin spinningCog;
        [SerializeField] Spin spinningCogAnti;
        [SerializeField] UILabel loadingText;
        //----------------------------------------
        [SerializeField] GenericNotificationPanel notificationPanelPrefab;
        [SerializeField] GenericConfirmationPanel confirmationPanelPrefab;
        [SerializeField] Collider fullScreenBlocker;
        [SerializeField] GameObject gameFontWarmupParent;
        //----------------------------------------

        private const string EmptySceneName = "EmptyScene";

        // Note that this transition manager is destroyed and reinstantiated on each transition.
        // This means that if we need to preserve a state, it needs to be static
        static TransitionManager instance;
        /// <summary>
        /// Set to the target's bundle key when the next scene starts loading, and cleared right
        /// after the current scene is swapped out.
        /// </summary>
        static BundleKey lastLoadedRoomBundleKey;
        static Vector3 lastPlayerPosition;

        static GameEvent<ExplorableRoomTransitionData> onNextEnterExplorableRoom = new GameEvent<ExplorableRoomTransitionData>();

        /// <summary>
        /// Kept so TerminateLoading can stop the running chain. LoadNextCoroutine also polls it to
        /// notice that the chain was terminated.
        /// </summary>
        IEnumerator currentLoadCoroutine = null;

        //----------------------------------------
        void Awake()
        {
            // If any of these references is missing, the method logs an error and returns early,
            // so the fade tween is left unreset.
            if (parentObj == null || panel == null || fadeTween == null || tipLabel == null || spinningCog == null || spinningCogAnti == null || fullScreenBlocker == null)
            {
                Debug.LogError("[Transition] Inspector has unset members, set them all now!");
                return;
            }

            fadeTween.ResetToBeginning();
        }

        //----------------------------------------
        public static void GoToExplorableRoom(ExplorableRoomTransitionData data)
        {
            Log.TrackInfo("[Transition] Transitioning to explorable room " + data);

            var transition = new ExplorableRoomTransition(data);

            // A running transition is redirected on the same instance: StartLoading stops the
            // current chain first, and the return data is left as it was.
            if (IsTransitioning)
            {
                // Load next scene from current loading
                instance.StartLoading(transition, InstantiateUIController(false, instance.panel.gameObject));
            }
            else
            {
                // Record the explorable currently being navigated, with the player's position, so that we can get back to it
                if (CurrentExplorableData != null)
                {
                    // The return point is the explorable room now in use. Its spawn is moved to
                    // where the local player stands when both the room logic and the player exist.
                    ExplorableReturnData = CurrentExplorableData.Copy();
                    if (ExplorableRoomLogic.instance && ExplorableRoomLogic.instance.localPlayer)
                    {
                        ExplorableReturnData.SetSpawnPosition(ExplorableRoomLogic.instance.localPlayer.position);
                    }
                }
                

                instance = InstantiateFromPrefab();

                // An uncached bundle means a download, so the progress overlay is shown instead of
                // the simple one.
                bool transitionWillTakeAges = !BundleManager.Instance.IsBundleCached(transition.ToBundleKey());

                // Load next scene from nothing
                instance.StartLoading(transition, InstantiateUIController(transitionWillTakeAges, instance.panel.gameObject));
            }
        }

        //----------------------------------------
        public static void ReturnToPreviousExplorableRoom()
        {
            // Check for IsTransitioning to prevent Map system skipping into random rooms
            if (IsTransitioning)
                return;

            // Returns to whatever ExplorableReturnData holds, as last set by GoToExplorableRoom,
            // GoToBattleRoom or OverrideReturnData.
            instance = InstantiateFromPrefab();
            var transition = new ExplorableRoomTransition(ExplorableReturnData);
            instance.StartLoading(transition, InstantiateUIController(false, instance.panel.gameObject));
        }

        //----------------------------------------
        public static void GoToBattleRoom(BattleRoomTransitionData toData, ExplorableRoomTransitionData returnData)
        {
            // Battle requests made during any transition are dropped, so the return data below is
            // replaced only when a new transition actually starts.
            if (IsTransitioning)
            {
                return;
            }

            Log.TrackInfo("[Transition] Transitioning to battle room " + toData);

            ExplorableReturnData = returnData;

            instance = InstantiateFromPrefab();

            var transition = new BattleRoomTransition(toData);

            // Show the progress overlay when the room bundle is not cached yet
            bool transitionWillTakeAges = !BundleManager.Instance.IsBundleCached(transition.ToBundleKey());

            instance.StartLoading(transition, InstantiateUIController(transitionWillTakeAges, instance.panel.gameObject));
        }

        //----------------------------------------
        public static void GoToLoginScene()
        {
            // Clearing both means ExitCoroutine passes null to HandleOnNextEnterExplorableRoom, so
            // logging out does not fire or clear pending explorable-entry subscribers.
            CurrentExplorableData = null;
            ExplorableReturnData = null;

            var logoutTransition = new LogoutTransition();

            // Unlike battle requests, logout interrupts a running transition. It always uses the
            // simple overlay.
            if (IsTransitioning)
            {
                instance.StartLoading(logoutTransition, InstantiateUIController(false, instance.panel.gameObject));
            }
            else
            {
                instance = InstantiateFromPrefab();
                instance.StartLoading(logoutTransition, InstantiateUIController(false, instance.panel.gameObject));
            }
        }

        // Workaround issue where we are leaving a room through a portal to a previously unseen room
        // If we're taking too long, the transition will attempt to return to the explorable from which the portal came from
        // We don't know what the position of the player is, because the portal he went through probably doesn't exist yet in that explorable
        public static void OverrideReturnData(ExplorableRoomTransitionData data)
        {
            ExplorableReturnData = data;
        }

        //----------------------------------------
        static TransitionManager InstantiateFromPrefab()
        {
            var instanceGO = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Loading/UI (loading)")) as GameObject;
            var instance = instanceGO.GetComponent<TransitionManager>();
            // The overlay has to survive the scene loads it drives. ExitCoroutine later destroys
            // parentObj.
            DontDestroyOnLoad(instance.gameObject);

            return instance;
        }

        static TransitionUIController InstantiateUIController(bool transitionWillTakeAges, GameObject parent)
        {
            if(transitionWillTakeAges)
            {
                Texture2D blackTex = Resources.Load("GUI/BlackTex") as Texture2D;
                return ProgressTransitionUIController.InstantiateFromPrefab(parent, blackTex);
            }
            else
            {
                return SimpleTransitionUIController.InstantiateFromPrefab(parent);
            }
        }

        //----------------------------------------
        void StartLoading(BaseTransition transition, TransitionUIController transitionUIController = null)
        {
            // Any earlier chain on this instance is stopped first, so two load chains never step
            // the same overlay.
            TerminateLoading();

            spinningCog.rotationsPerSecond = Vector3.forward * cogSpinRate;
            spinningCogAnti.rotationsPerSecond = Vector3.forward * -cogSpinRate;

            bool isOk = true;
            if (transition == null)
            {
                Debug.LogError("[Transition] Cannot load, no transition!");
                isOk = false;
            }
            if (string.IsNullOrEmpty(transition.RoomKey))
            {
                Debug.LogError("[Transition] Cannot load, no room key!");
                isOk = false;
            }

            if (isOk)
            {
                Log.TrackInfo("Transition", "Starting transition to room=" + transition.RoomKey);
                currentLoadCoroutine = LoadCoroutine(transition, transitionUIController);
                StartCoroutine(currentLoadCoroutine);
            }
            else
            {
                // On invalid input the method skips straight to ExitCoroutine, which hides and
                // destroys the overlay without changing rooms.
                StartCoroutine(ExitCoroutine(transition, transitionUIController));
            }
        }

        //----------------------------------------
        void TerminateLoading()
        {
            if (currentLoadCoroutine == null)
            {
                return;
            }

            // Stopping the outer chain halts its remaining steps. The field is nulled so that
            // loops polling it can stop as well.
            StopCoroutine(currentLoadCoroutine);
            currentLoadCoroutine = null;

            Debug.LogWarning("[Transition] Terminated current transition");
        }

        //----------------------------------------
        void UpdateTipLabel()
        {
            tipLabel.text = LoadingTipsScriptableObject.GetRandomTip();
        }
    
        void UpdateRoomLabel(BaseTransition transition)
        {
            // An empty key leaves the previous label in place. A NotSupportedException from the
            // name lookup blanks the label.
            if (!String.IsNullOrEmpty(transition.RoomKey))
            {
                try
                {
                    roomLabel.text = "Travelling to " + RegionController.GetRoomName(transition.RoomKey);
                }
                catch (NotSupportedException)
                {
                    roomLabel.text = "";
                }
            }
        }

        static void HandleOnNextEnterExplorableRoom(ExplorableRoomTransitionData data)
        {
            if(data == null || onNextEnterExplorableRoom == null)
            {
                return;
            }

            // Clearing right after firing makes every subscription one-shot.
            onNextEnterExplorableRoom.Fire(data);
            onNextEnterExplorableRoom.Clear();
        }

        //----------------------------------------
        IEnumerator LoadCoroutine(BaseTransition transition, TransitionUIController transitionUIController)
        {
            // The steps run strictly in sequence: the server room changes before the old scene is
            // unloaded, and the new scene loads only after the unload has released bundles and
            // assets.
            yield return StartCoroutine(EnterCoroutine(transition, transitionUIController));
            yield return StartCoroutine(ChangeRoomCoroutine(transition, transitionUIController));
            yield return StartCoroutine(UnloadCurrentCoroutine());
            yield return StartCoroutine(LoadNextCoroutine(transition, transitionUIController));
            yield return StartCoroutine(ExitCoroutine(transition, transitionUIController));
        }

        //----------------------------------------
        void RequestFontChars()
        {
            // Calls Request on each RequestChars under the warmup parent once the new scene has
            // loaded.
            var fontChars = gameFontWarmupParent.GetComponentsInChildren<RequestChars>();
            foreach(var fontChar in fontChars)
            {
                fontChar.Request();
            }
        }

        //----------------------------------------
        IEnumerator EnterCoroutine(BaseTransition transition, TransitionUIController transitionUIController)
        {
            fullScreenBlocker.enabled = true;
            IsTransitioning = true;
            UpdateTipLabel();
            // RegionController is told about the target room before the server room change is
            // requested.
            RegionController.UpdatePlayersRoom(transition.RoomKey);

            // The room stays locked until ExitCoroutine unlocks it.
            GameCore.Instance.LockRoom();

            Log.TrackInfo("Transition", "Showing transition");
            if (transitionUIController != null)
            {
                transitionUIController.Show(true);
            }
            
            fadeTween.PlayForward();

            // Waiting for the tween's duration lets the fade-in finish before the room change
            // starts.
            yield return new WaitForSeconds(fadeTween.Duration);
        }

        //----------------------------------------
        IEnumerator ChangeRoomCoroutine(BaseTransition transition, TransitionUIController transitionUIController)
        {
            bool hasChangedRoom = false;
            bool isOk = true;
            // The callback may arrive on a later frame. A false result ends the wait loop below.
            transition.ChangeRoom(result =>
            {
                isOk = result;
                hasChangedRoom = true;
            });


            float changeRoomStartTime = Time.time;


            Log.TrackInfo("Transition", "Waiting to change to room=" + transition.RoomKey);

            bool waiting = true;
            // Each pass starts with waiting set to false, and any unmet condition sets it again,
            // so the loop ends only when the room has changed and GameCore is ready. With the
            // default 8 s, a condition still unmet once Time.time passes start + 8 fails the
            // transition, while a missing local user fails it at once.
            while (waiting && isOk)
            {
                waiting = false;

                bool atTimeout = Time.time > secondsToChangeRoomBeforeTimeout + changeRoomStartTime;

                if (!hasChangedRoom)
                {
                    if (atTimeout)
                    {
                        Debug.LogError("[Transition] Timed out while waiting to change to room=" + transition.RoomKey);
                        isOk = false;
                    }
                    waiting = true;
                }

                // Logout transitions skip both the readiness check and the local-user check.
                if (!(transition is LogoutTransition || GameCore.Instance.IsReadyToTransition))
                {
                    if (atTimeout)
                    {
                        Debug.LogError("[Transition] Timed out while waiting for GameCore to get ready for transition");

                        if (GameCore.Instance.Status != GameStatus.Ready)
                        {
                            Debug.LogError("[Transition] GameCore status is " + GameCore.Instance.Status + " when it should be Ready");
                        }

                        if (!Item.ItemManager.Instance.IsReady)
                        {
                            Debug.LogError("[Transition] ItemManager is not ready");
                        }

                        if (!StatsManager.Instance.IsInitialized)
                        {
                            Debug.LogError("[Transition] StatsManager is not initialised");
                        }
                        
                        if (!BundleManager.Instance.IsInitialized)
                        {
                            Debug.LogError("[Transition] BundleManager is not initialised");
                        }
                        
                        if (!PermissionManager.Instance.Ready)
                        {
                            Debug.LogError("[Transition] PermissionManager is not ready");
                        }
                        
                        if (!EpisodeManager.Instance.Ready)
                        {
                            Debug.LogError("[Transition] EpisodeManager is not ready");
                        }

                        isOk = false;
                    }
                    waiting = true;
                }

                if (!(transition is LogoutTransition || GameCore.Instance.LocalUser != null))
                {
                    Debug.LogError("[Transition] Local user doesn't exist while trying to change to room=" + transition.RoomKey);
                    isOk = false;
                }

                yield return null;
            }

            if (isOk)
            {
                Log.TrackInfo("Transition", "Successfully changed to room=" + transition.RoomKey);
            }
            else
            {
                // Going back is offered only when both explorable records exist and neither the
                // current room nor the target room is a battle. Otherwise the network error flow
                // runs.
                bool shouldContinueToReturnRoom = (ExplorableReturnData != null &&
                                                   CurrentExplorableData != null) &&
                                                  (!Battle.BattleRoomLogic.IsCreated &&
                                                   !(transition is BattleRoomTransition));

                if(shouldContinueToReturnRoom)
                {
                    // Stops the outer chain, so the unload and load steps never run after a failed
                    // change.
                    TerminateLoading();
                    var messageCode = AetherlightMessage.FailedTransition;
                    Debug.LogError("[Transition] Showing message=" + messageCode.ToMessage());
                    var confirmationPanel = InstantiatePanel(confirmationPanelPrefab);
                    confirmationPanel.Populate
                    (
                        messageCode,
                        () =>
                        {
                            // This button runs only ExitCoroutine, so the current scene, which has
                            // not been unloaded, is simply uncovered.
                            StartCoroutine(ExitCoroutine(transition, transitionUIController));
                        },
                        AetherlightMessageExtensions.QuitButtonText,
                        () =>
                        {
                            // Quit
                            GameCore.Instance.Quit(true);
                        }
                    );
                    confirmationPanel.Show();
                }
                else
                {
                    // UnloadCurrentCoroutine resets this flag on the next transition that gets
                    // that far.
                    RequestManager.Instance.IsExperiencingNetworkIssues = true;
                    StartCoroutine(OnErrorCoroutine(transitionUIController));
                }
            }
        }

        //----------------------------------------
        IEnumerator UnloadCurrentCoroutine()
        {
            Log.TrackInfo("Transition", "Unloading current scene");

            // Wait for all transactions to complete to prevent the issue where on Unity scene unload the disconnect message is broadcast by smartfox
            const float transactionTimeout = 7.0f;
            float transactionStartTime = Time.unscaledTime;
            // Uses unscaled time, so this 7 s limit does not depend on Time.timeScale. On timeout
            // the transition continues anyway.
            while (RequestManager.Instance.UserTransactionStack.IsWaitingOnServer) 
            {
                if (Time.unscaledTime > transactionStartTime + transactionTimeout)
                {
                    Debug.LogError("Timed out waiting for server transaction response, continuing transition");
                    break;
                }
                yield return null;
            }

            // A transaction still open after the wait is discarded, and the managers are
            // reinitialised.
            if (RequestManager.Instance.UserTransactionStack.HasTransactionInProgress)
            {
                Debug.LogError("Discarding transaction in progress, continuing transition");
                RequestManager.Instance.UserTransactionStack.Discard();
                GameCore.Instance.InitialiseManagers("Aetherlight");
            }
            RequestManager.Instance.IsExperiencingNetworkIssues = false;
            
            // Save the player prefs every time we switch rooms (in case we crash and can't save on exit)
            PlayerPrefs.Save();
            
            AudioService.Instance.SFX.ClearPool();
            if (UIGamePanelManager.Instance)
            {
                UIGamePanelManager.Instance.Cleanup();
            }

            // Nullify the current room object prior to offloading the scene. When the scene loads it'll call CreateFromRoomBundle and create a new one
            GameCore.Instance.NullifyCurrentRoomObject();

            // Loading the empty scene replaces the room's scene before all bundles, unused assets
            // and garbage are released in the steps below.
            Application.LoadLevel(EmptySceneName);

            yield return null;

            lastLoadedRoomBundleKey = null;
            BundleManager.Instance.UnloadAllBundles();

            yield return null;

            // Unload any unused assets
            yield return Resources.UnloadUnusedAssets();

            yield return null;

            // Force a cleanup of any otherwise dangling memory
            GC.Collect();

            yield return null;
        }

        //----------------------------------------
        IEnumerator LoadNextCoroutine(BaseTransition transition, TransitionUIController transitionUIController)
        {
            Log.TrackInfo("Transition", "Loading scene from room=" + transition.RoomKey);
            lastLoadedRoomBundleKey = transition.ToBundleKey();
            // The transition's coroutine is stepped by hand rather than started. This lets each
            // step be checked for a lost local user or termination, and be followed by a progress
            // update.
            IEnumerator loadingCoroutine = transition.LoadCoroutine();

            float lastProgress = 0.0f;
            float lastProgressTime = Time.time;

            bool isOk = true;

            // Wraps the load in a user transaction that is ended after the loop. The yield break
            // path below skips End, and OnErrorCoroutine discards the stack instead.
            RequestManager.Instance.UserTransactionStack.Start(GameCore.Instance.SmartFox, "LoadNextScene", null);
            while (true)
            {
                if(GameCore.Instance.LocalUser == null && !(transition is LogoutTransition))
                {
                    Debug.LogError("[Transition] Local user doesn't exist while loading next room=" + transition.RoomKey);
                    isOk = false;
                    break;
                }

                // TerminateLoading nulls this, for example when a stall timeout below starts
                // OnErrorCoroutine, so the next pass leaves the loop.
                if (currentLoadCoroutine == null)
                {
                    yield break;
                }

                if (!loadingCoroutine.MoveNext())
                {
                    break;
                }

                yield return loadingCoroutine.Current;

                float progress = transition.Progress;
                if (transitionUIController != null)
                {
                    transitionUIController.UpdateProgress(progress);
                }

                // The cast truncates, so progress 0.725 shows as "72%".
                loadingText.text = string.Format("{0}%", (int)(progress * 100));

                // The stall timer restarts whenever progress moves. With the default 12 s, a bar
                // stuck at 0.5 for more than 12 s starts the error flow.
                if (Mathf.Approximately(lastProgress, progress))
                {
                    if (Time.time > lastProgressTime + secondsOfNoProgressBeforeTimeout)
                    {
                        Debug.LogError("[Transition] Timed out at progress=" + progress + " while loading next room=" + transition.RoomKey);
                        StartCoroutine(OnErrorCoroutine(transitionUIController));
                    }
                }
                else
                {
                    lastProgress = progress;
                    lastProgressTime = Time.time;
                }
            }
            RequestManager.Instance.UserTransactionStack.End("LoadNextScene");

            RequestFontChars();


            // The transition's own IsOk, set by its load coroutine, can fail a loop that otherwise
            // completed.
            isOk &= transition.IsOk;

            if (isOk)
            {
                Log.TrackInfo("Transition", "Successfully loaded scene for room=" + transition.RoomKey);

                var explorableTransition = transition as ExplorableRoomTransition;
                if(explorableTransition != null)
                {
                    // Only explorable transitions update this, so after a battle it still points
                    // at the explorable room the player left.
                    CurrentExplorableData = explorableTransition.Data;
                } 
                
            }
            else
            {
                Debug.LogError("[Transition] Encountered error loading scene for room=" + transition.RoomKey);
                StartCoroutine(OnErrorCoroutine(transitionUIController));
            }
        }

        //----------------------------------------
        IEnumerator ExitCoroutine(BaseTransition transition, TransitionUIController transitionUIController)
        {
            // On mobile, battles run at 45 frames per second and other rooms at 30.
            if (Utils.IsMobile)
            {
                if (transition is BattleRoomTransition)
                {
                    Application.targetFrameRate = 45;
                }
                else
                {
                    Application.targetFrameRate = 30;
                }
            }
            fullScreenBlocker.enabled = false;


            Log.TrackInfo("Transition", "Hiding transition");
            fadeTween.PlayReverse();

            yield return new WaitForSeconds(fadeTween.Duration);

            if (transitionUIController != null)
            {
                transitionUIController.Show(false);
            }

            Log.TrackInfo("Transition", "Cleaning up transition");
            // IsTransitioning is cleared before the event fires and the overlay is destroyed, so a
            // request made from a subscriber starts a fresh instance.
            GameCore.Instance.UnlockRoom();
            IsTransitioning = false;

            HandleOnNextEnterExplorableRoom(CurrentExplorableData);
            Destroy(parentObj);
        }

        //----------------------------------------
        IEnumerator OnErrorCoroutine(TransitionUIController transitionUIController)
        {
            // Stops the running chain first, so no later step runs under the error panel, and then
            // discards the open user transaction.
            TerminateLoading();

            RequestManager.Instance.UserTransactionStack.Discard();

            bool? hasNetwork = null;
            GameCore.Instance.CheckNetworkStatus(r => hasNetwork = r);
            while (hasNetwork == null)
            {
                yield return null;
            }

            const int noAction = -1;
            const int actionRetry = 0;
            const int actionQuit = 1;

            bool handled = false;

            int action = noAction;

            AetherlightMessage messageCode = AetherlightMessage.NoNetwork;

            bool forceLogout = false;

            // Causes are checked in this order: no network, API maintenance, a kicked connection,
            // then a generic connect failure. The first match sets the message.
            if (!handled && !hasNetwork.Value)
            {
                messageCode = AetherlightMessage.NoNetwork;
                handled = true;
            }

            if (!handled)
            {
                // Check whether the API is in maintenance
                bool? inMaintenance = null;
                StartCoroutine(GameCore.Instance.CheckApiIsInMaintenance(r => inMaintenance = r));
                while (inMaintenance == null)
                {
                    yield return null;
                }
                if (inMaintenance.Value)
                {
                    messageCode = AetherlightMessage.SmartFoxMaintenance;
                    handled = true;
                }
            }

            // A kick forces the notification panel, whose only button quits.
            if (!handled && GameCore.Instance.LastLostConnectionByKick)
            {
                messageCode = AetherlightMessage.SmartFoxCantConnect;
                forceLogout = true;
                handled = true;
            }

            if (!handled)
            {
                messageCode = AetherlightMessage.SmartFoxCantConnect;
            }

            Debug.LogError("[Transition] Showing message=" + messageCode.ToMessage());
            if (forceLogout)
            {
                var panel = InstantiatePanel(notificationPanelPrefab);
                panel.Populate
                (
                    messageCode.ToTitleText(),
                    messageCode.ToFormattedMessage(),
                    AetherlightMessageExtensions.QuitButtonText,
                    () =>
                    {
                        action = actionQuit;
                    },
                    true
                );
                panel.Show();
            }
            else
            {
                var panel = InstantiatePanel(confirmationPanelPrefab);
                panel.Populate
                (
                    messageCode,
                    () =>
                    {
                        action = actionRetry;
                    },
                    AetherlightMessageExtensions.QuitButtonText,
                    () =>
                    {
                        // Quit
                        action = actionQuit;
                    }
                );
                panel.Show();
            }

            // Polls each frame until a panel button sets the action.
            while (action == noAction)
            {
                yield return null;
            }

            switch (action)
            {
                case actionRetry:
                    {
                        var loadBackIntoBattle = Battle.BattleRoomLogic.IsCreated;
                        // Inside a battle, a retry reconnects to the start room; otherwise it
                        // reconnects to the return room.
                        GameCore.Instance.Reconnect(loadBackIntoBattle ? TransitionRoomMode.GoToStartRoom : TransitionRoomMode.GoToReturnRoom);
                        while (GameCore.Instance.Status == GameStatus.Connecting || GameCore.Instance.Status == GameStatus.LoggingIn)
                        {
                            yield return null;
                        }

                        // A failed reconnect reopens this error flow, so retries can repeat until
                        // one connects or the player quits.
                        if (GameCore.Instance.Status == GameStatus.FailedToConnect || GameCore.Instance.Status == GameStatus.Disconnected)
                        {
                            StartCoroutine(OnErrorCoroutine(transitionUIController));
                        }

                        break;
                    }

                case actionQuit:
                    {
                        GameCore.Instance.Quit(true);
                        break;
                    }
            }
        }

        //----------------------------------------
        // Called by the "Next Tip" button, see inspector
        public void OnTipButtonPress()
        {
            UpdateTipLabel();
        }

        //----------------------------------------
        T InstantiatePanel<T>(T panelPrefab, bool isNonModal = true) where T : UIGamePanel
        {
            var instance = UnityEngine.Object.Instantiate(panelPrefab);

            // Only the panel's direct children are moved to the overlay's layer.
            foreach (Transform child in instance.transform)
            {
                child.gameObject.layer = parentObj.layer;
            }

            // A depth one above the overlay panel draws the new panel in front of it. Both panels
            // created here keep the default isNonModal of true.
            instance.panel.depth = panel.depth + 1;
            parentObj.transform.AddChild(instance.transform, true);
            instance.IsNonModal = isNonModal;

            return instance;
        }
    }
}
