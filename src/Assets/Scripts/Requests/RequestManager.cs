/*
 * Runs each download as a Request: a start delegate opens a WWW, and a lazily built coroutine
 * watches its progress, fires callbacks, retries stalled attempts and reports the result.
 * RequestManager is a persistent singleton that owns the request queue and the user transaction
 * stack. It ticks both every frame and, once a second, turns their network-issue flags into an
 * on-screen message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Requests
{
	public class Request
	{
		public string Id { get; private set; }
		public Action<Request> OnProgressChange { get; set; }
		public Action<Request> OnFinish { get; set; }

		public WWW WWW { get; private set; }
		public bool IsOk { get; private set; }

		public bool IsDownloading { get; private set; }
		public bool IsExperiencingNetworkIssues { get; private set; }

		public RequestType Type { get; private set; }
		public RequestPriority Priority { get; private set; }
		public RequestCancelMode CancelMode { get; private set; }
		public ThreadPriority BundleDecompressionThreadPriority { get; private set; }

		/// <summary>
		/// Created on first access and then reused, so a request that is cancelled and later
		/// restarted resumes the same iterator, attempt count included, instead of starting over.
		/// </summary>
		public System.Collections.IEnumerator Coroutine
		{
			get
			{
				if (coroutine == null)
				{
					coroutine = SendCoroutine();
				}

				return coroutine;
			}
		}

		/// <summary>
		/// Seconds without any change in WWW progress before an uncached attempt counts as stalled
		/// and is restarted; the network-issue flag is raised earlier, at 12 seconds.
		/// </summary>
		const float TimeoutWithNoProgress = 20f;
		const float NetworkIssuesTimeoutWithNoProgress = 12f;
		readonly StartRequestDelegate onStart;
		const float DelayBeforeRestart = 0.25f;
		/// <summary>
		/// CanCancel allows cancelling only while progress is below half; past that point the
		/// download is left to finish.
		/// </summary>
		const float ProgressCancelThreshold = 0.5f;
		readonly bool isCached;
		System.Collections.IEnumerator coroutine;

		public Request(string id, StartRequestDelegate onStart, RequestType type, bool isCached, Action<Request> onProgressChange = null, Action<Request> onFinish = null)
		{
			Id = id;
			if (onStart == null)
			{
				throw new ArgumentNullException();
			}
			this.onStart = onStart;

			OnProgressChange += onProgressChange;
			OnFinish += onFinish;
			this.isCached = isCached;

			WWW = null;
			IsOk = true;
			IsDownloading = false;
			UpdateType(type);
		}

		public void Start()
		{
			if (IsDownloading)
			{
				return;
			}

			IsDownloading = true;
			OpenRequest();
		}

		public void Cancel()
		{
			if (!IsDownloading)
			{
				return;
			}

			IsDownloading = false;

			if (WWW != null)
			{
				WWW.Dispose();
				WWW = null;
			}
		}

		public bool CanCancel
		{
			get { return IsDownloading && CancelMode != RequestCancelMode.NeverCancel && WWW.progress < ProgressCancelThreshold; }
		}

		public void UpdateType(RequestType type)
		{
			Type = type;
			// Cached requests are always Highest, so the queue never holds them back for priority
			// and, with Highest having no slot cap, never for slots either.
			Priority = isCached ? RequestPriority.Highest : type.ToPriorityLevel();
			CancelMode = type.ToCancelMode();
			BundleDecompressionThreadPriority = type.ToBundleDecompressionThreadPriority();
		}

		/// <summary>
		/// Each pass of the outer loop is one attempt, and the limit is retries plus one: for
		/// example 4 for a Highest request and 7 for ContentUpdate. A stalled attempt cancels,
		/// logs, restarts and loops. Every other exit falls through to the result check:
		/// completion, a null WWW, or running out of attempts.
		/// </summary>
		System.Collections.IEnumerator SendCoroutine()
		{
			int attempt = 0;
			while (attempt < Priority.NumRetryAttempts(Type) + 1)
			{
				while (WWW == null)
				{
					yield return null;
				}

				string url = WWW.url;
				float lastTimeOnProgressChange = Time.unscaledTime;
				float lastProgress = 0f;
				bool hasTimedOut = false;

				while (true)
				{
					// Callbacks fire only when progress really changes, and each change resets the
					// stall timer used below.
					if (!Mathf.Approximately(lastProgress, WWW.progress))
					{
						if (OnProgressChange != null)
						{
							OnProgressChange(this);
						}

						lastTimeOnProgressChange = Time.unscaledTime;
						lastProgress = WWW.progress;
					}

					yield return null;

					if (WWW == null || WWW.isDone)
					{
						break;
					}

					// Cached requests never stall out or raise the flag; for uncached ones any
					// retry attempt counts as a network issue at once.
					if (!isCached)
					{
						float noProgressInSeconds = Time.unscaledTime - lastTimeOnProgressChange;
						IsExperiencingNetworkIssues = attempt > 0 || noProgressInSeconds >= NetworkIssuesTimeoutWithNoProgress;
						hasTimedOut = noProgressInSeconds >= TimeoutWithNoProgress;
						if (hasTimedOut)
						{
							break;
						}
					}
				}

				if (!hasTimedOut)
				{
					break;
				}

				Cancel();
				yield return null;
				Log.TrackInfo("Requests", "Download timeout, request= " + Id + ", will soon begin retry attempt=" + (attempt + 1));
				yield return new WaitForSeconds(2f);
				Start();

				attempt++;
			}

			// Success needs the WWW to still exist, be done and carry no error; success gets one
			// last progress callback, and OnFinish runs in every outcome.
			IsOk = WWW != null && WWW.isDone && string.IsNullOrEmpty(WWW.error);
			if (IsOk && OnProgressChange != null)
			{
				OnProgressChange(this);
			}
			if (OnFinish != null)
			{
				OnFinish(this);
			}
		}

		private void OpenRequest()
		{
			WWW = onStart();
			WWW.threadPriority = BundleDecompressionThreadPriority;
		}
	}

	public class RequestManager : Singleton<RequestManager>
	{
		public IRequestQueue Queue
		{
			get { return requestQueue; }
		}

		public UpdateUserTransactionStack UserTransactionStack
		{
			get { return transactionStack; }
		}

		public bool IsExperiencingNetworkIssues { get; set; }

		RequestUIController uiController;
		RequestQueue requestQueue;
		UpdateUserTransactionStack transactionStack;

		void Awake()
		{
			DontDestroyOnLoad(gameObject);

			GameObject newUIObject = Instantiate(Resources.Load("Prefabs/UI (request)")) as GameObject;
			uiController = newUIObject.GetComponent<RequestUIController>();

			requestQueue = new RequestQueue();
			transactionStack = new UpdateUserTransactionStack();
			StartCoroutine(UpdateNetworkIssuesCoroutine());
		}

		void Update()
		{
			requestQueue.Update();
			transactionStack.Update();
		}

		/// <summary>
		/// True only when some source reports trouble while the game is connecting or has failed to
		/// connect. No notification or confirmation panel may already be on screen, unless there is
		/// no panel manager at all.
		/// </summary>
		bool CheckWhetherHasNetworkIssues()
		{
			if (IsExperiencingNetworkIssues || requestQueue.IsExperiencingNetworkIssues || transactionStack.IsExperiencingNetworkIssues)
			{
				GameStatus gameStatus = GameCore.Instance.Status;
				if (
					gameStatus == GameStatus.Connecting
					|| gameStatus == GameStatus.ConnectingToTribeAcademy
					|| gameStatus == GameStatus.FailedToConnect)
				{
					return !UIGamePanelManager.Instance || !UIGamePanelManager.Instance.IsNotificationOrConfirmationPanelShowing();
				}
			}
			return false;
		}

		/// <summary>
		/// Acts only when the result changes, so the UI is told once per transition. Hiding passes
		/// the same text, so a different message shown in the meantime is left alone.
		/// </summary>
		System.Collections.IEnumerator UpdateNetworkIssuesCoroutine()
		{
			bool prevHasIssues = false;
			while (true)
			{
				bool hasIssues = CheckWhetherHasNetworkIssues();
				if (prevHasIssues != hasIssues)
				{
					if (hasIssues)
					{
						uiController.ShowNetworkMessage("Please standby, experiencing network issues");
					}
					else
					{
						uiController.HideNetworkMessage("Please standby, experiencing network issues");
					}
				}

				prevHasIssues = hasIssues;

				yield return new WaitForSeconds(1f);
			}
		}

		public void ShowBusyMessage(bool show)
		{
			if (show)
			{
				uiController.ShowNetworkMessage("Event in progress, please stay in room");
				return;
			}

			uiController.HideNetworkMessage("Event in progress, please stay in room");
		}
	}
}
