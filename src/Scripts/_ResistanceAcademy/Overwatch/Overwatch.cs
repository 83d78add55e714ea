/*
 * Acts as the academy scene's hub. It keeps a static instance, owns a ResistanceAcademyLoader, and
 * switches between the bridge panel and the comparison engine panel, holding at most one reference
 * to each. LoadChapter stores the chapter key in PlayerPrefs and starts a coroutine that waits on
 * the loader, then lists the chapter's activities on the bridge. ChangeActivity opens the view for
 * an activity's type. CompleteActivity grants rewards, may show a completion panel that reloads
 * the chapter, and reports completion to the server.
 */
using Clans.Fabric;
using Sfs2X.Entities.Data;
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Collections;
using FilmStudio;
using Sfs2X.Core;

namespace ResistanceAcademy
{
	public class Overwatch : MonoBehaviour
	{
		const string CurrentChapterPrefKey = "ResistanceAcademy.CurrentChapter";

		[SerializeField] Camera foregroundCamera;
		[SerializeField] GameObject laurentUIParent;

		/// <summary>
		/// The chapter most recently requested through LoadChapter, even when its load was skipped
		/// because another load was running.
		/// </summary>
		ChapterDefinition currentChapter;
		/// <summary>
		/// Lets only one LoadChapterCoroutine do work at a time.
		/// </summary>
		bool isLoadingChapter;

		BridgePanelController bridgePanel;
		ComparisonEnginePanelController comparisonEnginePanel;

		public AnswerNodeController activeNode;
		public UIUserItem uiUserItem;
		public bool CompletedState = false;

		public static Overwatch instance { get; private set; }

		Sfs2X.SmartFox SmartFox { get { return Singleton<GameCore>.Instance.SmartFox; } }
		public ResistanceAcademyLoader Loader { get; private set; }

		public BridgePanelController BridgePanel { get { return bridgePanel; } }
		public ComparisonEnginePanelController ComparisonEnginePanel { get { return comparisonEnginePanel; } }
		public Camera ForegroundCamera { get { return foregroundCamera; } }
		public string currentPosition = "bridge";


		public string CurrentChapterKey
		{
			// Persists across sessions; the getter returns null when nothing has been stored.
			get { return PlayerPrefs.GetString(CurrentChapterPrefKey, null); }
			private set { PlayerPrefs.SetString(CurrentChapterPrefKey, value); }
		}

		public ActivityData CurrentActivity { get; private set; }


		#region Setup

		void Awake()
		{
			StartCoroutine(
					 UIGamePanelManager.InstantiateUICoroutine(true)
			 );

			instance = this;
			Loader = new ResistanceAcademyLoader();
			isLoadingChapter = false;
		}

		// Use this for initialization
		void Start()
		{
			ShowBridgePanel(true);
			UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.ResistanceAcademy;
		}

		#endregion

		#region Coroutines

		IEnumerator LoadUnlockedChaptersCoroutine()
		{
			// Waits one frame before initializing the bridge panel.
			yield return null;

			if (bridgePanel)
			{
				bridgePanel.Initialize(laurentUIParent);

			}
		}

		IEnumerator LoadChapterCoroutine(ChapterDefinition chapter, bool forceDataRefresh)
		{
			// A call made while another load runs exits here. The running load picks up the newer
			// request when it ends.
			if (isLoadingChapter || chapter == null)
				yield break;

			isLoadingChapter = true;

			float startTime = Time.time;

			Debug.Log("[RES.OVERWATCH] Started loading chapter \"" + chapter.Key + "\"");

			// Start loading the chapter data
			Loader.LoadChapter(chapter.Key, forceDataRefresh);

			// Wait for the chapter to load
			ChapterData loadedChapter;
			// Stays false until the loader has an entry for the key. A forced reload leaves a null
			// entry, which ends the wait with a null loadedChapter; in that case no activities are
			// shown.
			while (!Loader.TryGetLoadedChapter(chapter.Key, out loadedChapter))
				yield return null;

			// show activities on the bridge
			if (bridgePanel)
			{
				List<ActivityData> activityDatas = new List<ActivityData>();

				if (loadedChapter != null)
				{
					foreach (ActivityDefinition def in loadedChapter.ChapterDefinition.Activities)
					{
						if (def == null)
							continue;

						// Pairs each activity definition with the user's progress record for the
						// same key; userActivity is null when there is no match.
						UserActivityData userActivity = loadedChapter.MainUserActivities.Find(ua => ua.Key == def.Key);
						ActivityData activityData = new ActivityData(def, userActivity);
						activityDatas.Add(activityData);
					}
				}

				if (loadedChapter != null && loadedChapter.ChapterDefinition != null)
					bridgePanel.ShowActivities(activityDatas);
			}

			Debug.Log(string.Format("[RES.OVERWATCH] Finished loading chapter \"{0}\" ({1:f2}s)",
							chapter.Key,
							Time.time - startTime));

			isLoadingChapter = false;
			// Loads a chapter requested during this load. For example, while A loads,
			// LoadChapter(B) exits early but sets currentChapter to B, so B is loaded here when A
			// ends, without a forced refresh.
			if (currentChapter != null && currentChapter != chapter)
				StartCoroutine(LoadChapterCoroutine(currentChapter, false));
		}

		#endregion

		#region UI

		void ShowComparisonEnginePanel(bool show, ActivityData activity)
		{
			if (bridgePanel)
				bridgePanel.Hide();

			// A Unity object converts to bool as "exists and not destroyed". This returns when the
			// wanted visibility already matches whether a panel is held.
			if (show == comparisonEnginePanel) // comparison engine panel visibility already matches param
				return;

			if (show)
			{
				comparisonEnginePanel = UIGamePanelManager.Instance.Show<ComparisonEnginePanelController>();
				ComparisonEnginePanel.ShowEngine(activity);
			}
			else
			{
				if (comparisonEnginePanel)
					comparisonEnginePanel.Hide();

				comparisonEnginePanel = null;
			}
		}

		#endregion

		#region Public Methods

		public void LoadChapter(ChapterDefinition chapter, bool forceDataRefresh = false)
		{
			if (chapter == null)
				return;

			// Start a coroutine to load the chapter
			StartCoroutine(LoadChapterCoroutine(chapter, forceDataRefresh));

			// Stored even when the coroutine bails out early, so a deferred load can still run it
			// later.
			CurrentChapterKey = chapter.Key;
			currentChapter = chapter;
		}

		public void ShowBridgePanel(bool show)
		{
			if (comparisonEnginePanel) // Close comparison engine panel if it is open
				comparisonEnginePanel.Hide();

			if (show == bridgePanel) // bridge panel visibility already matches param
				return;

			if (show)
			{
				bridgePanel = UIGamePanelManager.Instance.Show<BridgePanelController>();
				StartCoroutine(LoadUnlockedChaptersCoroutine());
			}
			else
			{
				// sanity check
				if (bridgePanel)
					bridgePanel.Hide();

				bridgePanel = null;
			}
		}

		public void ChangeActivity(ActivityData activity)
		{
			if(activity == null)
				return;

			CurrentActivity = activity;

			// Workbook opens its URL outside the app, and ActionLearning opens its panel at depth
			// 101. Any unlisted type throws NotSupportedException.
			switch (activity.ActivityDefinition.ActivityType)
			{
				case ActivityType.ComparisonEngine:
					ShowComparisonEnginePanel(true, activity);
					break;
				case ActivityType.Workbook:
					if (activity.ActivityDefinition is WorkbookDefinition)
					{
						Application.OpenURL((activity.ActivityDefinition as WorkbookDefinition).Url);
					}
					break;
				case ActivityType.ActionLearning:
					var clmPanel = UIGamePanelManager.Instance.Show<ActionLearningPanel>();
					clmPanel.panel.depth = 101;

					break;
				default:
					throw new System.NotSupportedException();
			}
		}

		public void CompleteActivity(ActivityData activity, Action onComplete = null)
		{
			if (activity == null ||
				 activity.ActivityDefinition == null ||
				 activity.UserActivity == null)
				return;

			bool showCompletePanel = true;

			// Only ComparisonEngine and Workbook can be completed; any other type throws before
			// rewards are granted. Workbook completion grants rewards without the completion
			// panel.
			switch (activity.ActivityDefinition.ActivityType)
			{
				case ActivityType.ComparisonEngine:
					if (ComparisonEnginePanel != null)
					{
						ComparisonEnginePanel.Hide();
					}

					break;
				case ActivityType.Workbook:
					showCompletePanel = false;
					break;
				default:
					throw new System.NotSupportedException();
			}

			Item.ItemManager.Instance.AddPackage(activity.ActivityDefinition.Rewards);

			if (showCompletePanel)
			{
				var ac = UIGamePanelManager.Instance.Show<ActivityCompletePanel>();
				// When the completion panel invokes this callback, the bridge is shown again and
				// the chapter is reloaded with a forced refresh so its activities reflect the
				// completion.
				ac.Populate(activity.ActivityDefinition.Rewards, () =>
				{
					ShowBridgePanel(true); // comparisonEnginePanel = null   has been called at this point in the game
					LoadChapter(currentChapter, true);
					ac.Hide();
				} );
			}

			// The activity is marked complete locally before the server call. onComplete runs only
			// when the server confirms; a failure is only logged.
			activity.UserActivity.MarkAsComplete();
			TAExtensionRequestUtility.UpdateRAUserActivity(SmartFox, (bool r) =>
				{
					if (!r)
					{
						Debug.LogError("[RES.OVERWATCH] Failed to tell server that activity " +
											activity.ActivityDefinition.Key + " is complete");
					}
					else
					{
						if (onComplete != null)
							onComplete();
					}
				},
				activity.UserActivity
			);

		}


		#endregion
	}
}
