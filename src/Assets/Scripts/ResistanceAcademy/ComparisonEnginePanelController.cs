/*
 * A game panel that downloads a comparison engine from an asset bundle and hosts it. ShowEngine
 * destroys every engine under enginesParent, then starts LoadEngine, which takes only a
 * ComparisonEngineDefinition paired with UserComparisonEngineData. LoadEngine fetches the bundle
 * named by the definition's key, parents the engine under enginesParent, builds the answer nodes
 * on the conveyor belt and then initializes the engine between two sets of panels. DraggableAnswer
 * lazily creates the single ItemHover that every answer node shares. OnBridgeButtonPress sends the
 * engine's user data through the extension request utility, shows the bridge panel when Overwatch
 * exists and hides this panel, which also unloads the engine.
 */
namespace ResistanceAcademy
{
    using UnityEngine;

    public class ComparisonEnginePanelController : UIGamePanel
    {
		[SerializeField]
		private GameObject enginesParent;

        [SerializeField]
        private ItemHover draggableAnswerPrefab;

        [SerializeField]
        private ConveyorBeltController conveyorBeltController;

        [SerializeField]
        private UIPanel[] behindEnginePanels;

        [SerializeField]
        private UIPanel[] inFrontEnginePanels;

        [SerializeField]
        private GameObject loadingUIParent;
        public GameObject BibleControllerLink;

        /// <summary>
        /// Set only inside the download callback, from the engine's children; answer nodes,
        /// QuestionPanelController and OnBridgeButtonPress all reach the picket controller or user
        /// data through it.
        /// </summary>
        public ComparisonEngineController CurrentEngine { get; private set; }

        public ConveyorBeltController ConveyorBelt
        {
            get
            {
                return conveyorBeltController;
            }
        }

        public TweenUVRect backgroundBack;
        public TweenUVRect backgroundFront;

        /// <summary>
        /// Used as the y component of each background tween's xySpeed once an engine with a scroll
        /// view loads.
        /// </summary>
        public float backgroundBackSpeed=-20;
        public float backgroundFrontSpeed=-45;

        /// <summary>
        /// Kept from the last LoadEngine that passed its type checks so OpenBible can read its
        /// chapter list.
        /// </summary>
        private ActivityDefinition currentActivityDef;

        private ItemHover draggableAnswer;

        public ItemHover DraggableAnswer
        {
            get
            {
                // Created on first access only when a prefab is assigned; it is then parented to
                // this panel with its transform reset, and later calls return the same instance.
                if (draggableAnswer == null && draggableAnswerPrefab)
                {
                    draggableAnswer = Instantiate<ItemHover>(draggableAnswerPrefab);
                    draggableAnswer.transform.parent = this.transform;
                    draggableAnswer.transform.Reset();
                }
                return draggableAnswer;

            }
        }

        public override void Hide()
        {
            // Unloads before the base hide so the engine's objects go away with the panel.
            UnloadCurrentEngine();
            base.Hide();
        }

        public void ShowEngine(ActivityData activity)
        {
            if (activity == null || activity.ActivityDefinition == null)
            {
                return;
			}

            // Clears the old engine first, so the parent holds at most the newly loaded engine
            // once the download finishes.
            UnloadCurrentEngine();

            StartCoroutine(LoadEngine(activity));
        }

        /// <summary>
        /// Does nothing until an engine has been loaded. A list such as "1,5,12" becomes {1, 5,
        /// 12}; if there is no list, the reader still opens but gets no chapters.
        /// </summary>
        public void OpenBible()
        {
            if (currentActivityDef != null)
            {
                var engineDef = currentActivityDef as ComparisonEngineDefinition;
                int[] chapters = null;
                if (engineDef != null && !string.IsNullOrEmpty(engineDef.BibleChapters))
                {
                    var chaptersStr = engineDef.BibleChapters.Split(',');
                    chapters = new int[chaptersStr.Length];
                    for (int i = 0; i < chaptersStr.Length; i++)
                    {
                        // int.Parse throws on any piece that is not an integer, for example the
                        // empty piece in "3,,4".
                        chapters[i] = int.Parse(chaptersStr[i]);
                    }
                }
                else
                {
                    Debug.Log("Bible reader missing chapter info!!");
                }

                var reader = UIGamePanelManager.Instance.Show<BibleWindowController>(false);

                if (chapters != null)
                {
                    reader.SetChapters(chapters);
                }
            }
        }

        private void ShowLoadingUI(bool show)
        {
            // Without a loading UI parent, showing and hiding it is a no-op.
            if (!loadingUIParent)
            {
                return;
            }

            loadingUIParent.SetActive(show);
        }

        private System.Collections.IEnumerator LoadEngine(ActivityData activity)
        {
            if (activity == null || activity.ActivityDefinition == null ||
                activity.UserActivity == null)
            {
                yield break;
            }

            // The user data and the definition must both be the comparison engine kinds; anything
            // else is logged and the load stops.
            if (!((activity.UserActivity) is UserComparisonEngineData) ||
                !((activity.ActivityDefinition) is ComparisonEngineDefinition))
            {
                Debug.LogError("[RESISTANCE.CE] Could not load comparison engine, " +
                               "config contains data for wrong type of activity!");
                yield break;
            }

            currentActivityDef = activity.ActivityDefinition;

            ShowLoadingUI(true);

            Bundles.BundleKey uri = new Bundles.BundleKey(Bundles.BundleType.Generic, currentActivityDef.Key);

            // The coroutine waits for the download; the callback below runs with the loaded
            // GameObject, or with null.
            yield return StartCoroutine(Bundles.BundleManager.Instance.DownloadAndDo
                                        <GameObject>(uri,
                                            (engineGO) => {
                            // The loading UI is hidden before the null check, so a failed download
                            // still clears it.
                            ShowLoadingUI(false);

                            if (engineGO == null || !enginesParent)
                            {
                                return;
                            }

                            CurrentEngine = engineGO.GetComponentInChildren<ComparisonEngineController>();

                            engineGO.transform.parent = enginesParent.transform;
                            engineGO.transform.Reset();
                            engineGO.gameObject.layer = this.gameObject.layer;

                            var engineDef = activity.ActivityDefinition as ComparisonEngineDefinition;
                            var userCE = activity.UserActivity as UserComparisonEngineData;

                            if (conveyorBeltController)
                            {
                                // Must run before Initialize: BuildPickets registers every answer
                                // node in the user's PicketStates, and Initialize's
                                // MapAnswerPositions can only place nodes found there.
                                conveyorBeltController.BuildPickets(engineDef, userCE);
                            }

                            foreach (var panel in behindEnginePanels)
                            {
                                // creates a depth gap between the two sets of panels
                                panel.depth = 200;
                            }
                            // CurrentEngine comes from GetComponentInChildren and is not checked,
                            // so the bundle must contain a ComparisonEngineController.
                            CurrentEngine.Initialize(userCE, 201);
                            foreach (var p in inFrontEnginePanels)
                            {
                                p.depth = 202;
                            }

							var backgroundScrollView = engineGO.GetComponentInChildren<UIScrollView>();
                            // Both background layers take their momentum from the engine's scroll
                            // view, and each is skipped if it is unassigned.
                            if (backgroundScrollView != null)
                            {
	                            if(backgroundBack != null)
	                            {
		                            backgroundBack.scrollviewForMomentum = backgroundScrollView;
		                            backgroundBack.xySpeed = new Vector2(0, backgroundBackSpeed);
		                        }

	                            if(backgroundFront != null)
	                            {
			                        backgroundFront.scrollviewForMomentum = backgroundScrollView;
			                        backgroundFront.xySpeed = new Vector2(0, backgroundFrontSpeed);
	                            }
                            }

                        }, Requests.RequestType.ResistanceAcademyActivityBundle, false));
        }

        /// <summary>
        /// Destroys every child of enginesParent; Unity finishes the Destroy calls at the end of
        /// the frame.
        /// </summary>
        private void UnloadCurrentEngine()
        {
            if (!enginesParent)
            {
                return;
            }

            foreach (Transform engine in enginesParent.transform) {
                Destroy(engine.gameObject);
            }
        }

        public void OnBridgeButtonPress()
        {
            // Requires a loaded engine, since CurrentEngine is used without a null check.
            var activityData = CurrentEngine.UserData;
            TAExtensionRequestUtility.UpdateRAUserActivity(Singleton<GameCore>.Instance.SmartFox,null, activityData);

            if (Overwatch.instance != null)
            {
                Overwatch.instance.ShowBridgePanel(true);
            }

            Hide();
        }
    }
}
