/*
 * Schedules Requests by priority. New ones wait in an unstarted list and start once their priority
 * is at or above the queue's current priority and a slot is free; after that, each Update advances
 * their coroutine one step until it finishes. The current priority follows the highest priority
 * among active and waiting requests. Raising it pulls cancellable lower-priority downloads out of
 * the active list. Public Cancel calls only record the request, and the work is done in the next
 * Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Requests
{
	class RequestQueue : IRequestQueue
	{
		public bool IsBusy { get { return activeRequests.Count > 0; } }
		public bool IsExperiencingNetworkIssues { get; private set; }

		RequestPriority currentPriority;
		IEnumerable<RequestPriority> allPriorities;
		readonly RequestPriority lowestPriority;
		Dictionary<string, Request> allRequests;
		Dictionary<RequestPriority, int> activeRequestCounts;

		List<Request> unstartedRequests;
		List<Request> activeRequests;
		List<Request> cancellingRequests;
		List<Request> startingRequests;
		List<Request> cancelledRequests;
		List<Request> finishedRequests;

		public RequestQueue()
		{
			// GetValues yields ascending values, so the reversed sequence runs Highest down to
			// Background; every priority loop here checks higher levels first, and lowestPriority
			// is Background.
			allPriorities = System.Enum.GetValues(typeof(RequestPriority)).Cast<RequestPriority>().Reverse();
			lowestPriority = allPriorities.Last();
			allRequests = new Dictionary<string, Request>();
			activeRequestCounts = new Dictionary<RequestPriority, int>();
			foreach (RequestPriority p in allPriorities)
			{
				activeRequestCounts.Add(p, 0);
			}
			unstartedRequests = new List<Request>();
			activeRequests = new List<Request>();
			cancellingRequests = new List<Request>();
			startingRequests = new List<Request>();
			cancelledRequests = new List<Request>();
			finishedRequests = new List<Request>();

			ChangePriority(RequestPriority.Highest);
		}

		public void Add(Request request)
		{
			if (request == null)
			{
				return;
			}

			// Finished and forgotten requests leave allRequests, so an id may be queued again once
			// its earlier request is gone.
			if (allRequests.ContainsKey(request.Id))
			{
				Debug.LogError("[Requests] Duplicate request for " + request.Id + ", you should be using TryFind() and making use of the existing request!");
				return;
			}

			allRequests.Add(request.Id, request);
			// Newest first, so when slots are limited the most recently added requests of a level
			// start before older ones.
			unstartedRequests.Insert(0, request);

			if (currentPriority != request.Priority)
			{
				RefreshPriority();
			}
		}

		/// <summary>
		/// Unknown requests and ones already pending cancellation are ignored; disposal and list
		/// removal happen in HandleCancellingRequests.
		/// </summary>
		public void Cancel(Request request)
		{
			if (request == null || !allRequests.ContainsKey(request.Id))
			{
				return;
			}

			if (cancellingRequests.Contains(request))
			{
				return;
			}

			Debug.Log("[Requests] Cancelling request for " + request.Id);
			cancellingRequests.Add(request);
		}

		public void CancelAll(bool onlyUnstarted = false)
		{
			foreach (Request request in unstartedRequests)
			{
				Cancel(request);
			}

			if (onlyUnstarted)
			{
				return;
			}

			foreach (Request request in activeRequests)
			{
				Cancel(request);
			}
		}

		public void CancelAll(RequestType type, bool onlyUnstarted = false)
		{
			foreach (Request request in unstartedRequests)
			{
				if (request.Type == type)
				{
					Cancel(request);
				}
			}

			if (onlyUnstarted)
			{
				return;
			}

			foreach (Request request in activeRequests)
			{
				if (request.Type == type)
				{
					Cancel(request);
				}
			}
		}

		public bool TryFind(string id, out Request r)
		{
			return allRequests.TryGetValue(id, out r);
		}

		public string Trace()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("Request queue priority: {0}\n", currentPriority);

			sb.AppendFormat("   {0} unstarted\n", unstartedRequests.Count);
			foreach (RequestPriority p in allPriorities)
			{
				int num = unstartedRequests.Count(r => r.Priority == p);
				if (num > 0)
				{
					sb.AppendFormat("      {0}={1}\n", p, num);
				}
			}

			sb.AppendFormat("   {0} active\n", activeRequests.Count);
			foreach (RequestPriority p in allPriorities)
			{
				int num = activeRequests.Count(r => r.Priority == p);
				if (num > 0)
				{
					sb.AppendFormat("      {0}={1}\n", p, num);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Newly started requests get their first coroutine step in the same frame. Counts are
		/// rebuilt after cancellations, so the next frame's slot checks use real numbers.
		/// </summary>
		internal void Update()
		{
			HandleUnstartedRequests();
			HandleActiveRequests();
			HandleCancellingRequests();
			RefreshActiveCounts();

			// undo priority if idle at non-lowest priority
			if (currentPriority != lowestPriority)
			{
				RefreshPriority();
			}
		}

		void HandleUnstartedRequests()
		{
			if (unstartedRequests.Count == 0)
			{
				return;
			}

			// gather unstarted requests at or above the current priority
			foreach (Request r in unstartedRequests)
			{
				// Slot counts are bumped while gathering. For example, Default has 3 slots; with 2
				// active and 2 waiting, only the first waiting one starts this frame. MaxSlots of
				// 0 means no cap.
				RequestPriority priority = r.Priority;
				if (priority < currentPriority)
				{
					continue;
				}
				int maxSlots = priority.MaxSlots();
				if (maxSlots > 0 && activeRequestCounts[priority] >= maxSlots)
				{
					continue;
				}
				startingRequests.Add(r);
				activeRequestCounts[priority]++;
			}

			if (startingRequests.Count > 0)
			{
				foreach (Request request in startingRequests)
				{
					unstartedRequests.Remove(request);
					activeRequests.Add(request);
					request.Start();
				}
				startingRequests.Clear();

				// changes to the active list may affect the current priority
				RefreshPriority();
			}
		}

		void HandleActiveRequests()
		{
			IsExperiencingNetworkIssues = false;
			if (activeRequests.Count == 0)
			{
				return;
			}

			foreach (Request request in activeRequests)
			{
				// One MoveNext runs one frame of SendCoroutine; false means it ended and OnFinish
				// has already fired.
				if (!request.Coroutine.MoveNext())
				{
					finishedRequests.Add(request);
				}

				// Only Highest and High requests feed the queue-wide network-issue flag.
				bool isHighPriority = request.Priority == RequestPriority.Highest || request.Priority == RequestPriority.High;
				if (request.IsExperiencingNetworkIssues && isHighPriority)
				{
					IsExperiencingNetworkIssues = true;
				}
			}

			if (finishedRequests.Count > 0)
			{
				foreach (Request request in finishedRequests)
				{
					activeRequests.Remove(request);
					allRequests.Remove(request.Id);
				}
				finishedRequests.Clear();

				// changes to the active list may affect the current priority
				RefreshPriority();
			}
		}

		void HandleCancellingRequests()
		{
			if (cancellingRequests.Count == 0)
			{
				return;
			}
			foreach (Request request in cancellingRequests)
			{
				// Disposes the WWW if downloading. Requests cancelled by ChangePriority were
				// already taken out of activeRequests, so the unstarted list is tried next.
				request.Cancel();

				// remove from all lists
				if (!activeRequests.Remove(request))
				{
					unstartedRequests.Remove(request);
				}

				// forget the request entirely, or restart it later
				if (request.CancelMode == RequestCancelMode.CancelAndRestartWhenPriority)
				{
					// Restartable requests keep their allRequests entry and go to the back of the
					// unstarted list, reusing their existing coroutine.
					unstartedRequests.Add(request);
				}
				else
				{
					allRequests.Remove(request.Id);
				}

				cancelledRequests.Add(request);
			}

			if (cancelledRequests.Count > 0)
			{
				foreach (Request request in cancelledRequests)
				{
					cancellingRequests.Remove(request);
				}
				cancelledRequests.Clear();

				// changes to the active list may affect the current priority
				RefreshPriority();
			}
		}

		/// <summary>
		/// Marked requests leave activeRequests at once, so they stop being advanced and stop
		/// counting toward priority; HandleCancellingRequests disposes them later.
		/// </summary>
		void ChangePriority(RequestPriority priority)
		{
			currentPriority = priority;

			// cancel any active requests that are lower priority
			foreach (Request r in activeRequests)
			{
				if (r.Priority < currentPriority && r.CanCancel)
				{
					cancellingRequests.Add(r);
				}
			}

			if (cancellingRequests.Count > 0)
			{
				foreach (Request request in cancellingRequests)
				{
					activeRequests.Remove(request);
				}
			}
		}

		void RefreshActiveCounts()
		{
			bool hasActive = activeRequests.Count > 0;
			foreach (RequestPriority p in allPriorities)
			{
				// Recomputed from scratch, replacing the provisional increments made while
				// starting requests.
				activeRequestCounts[p] = hasActive ? activeRequests.Count((Request r) => r.Priority == p) : 0;
			}
		}

		/// <summary>
		/// Picks the highest level holding any active or unstarted request. For example, a Default
		/// download active while a Highest one waits gives Highest, and further Default starts are
		/// held back until no Highest request remains.
		/// </summary>
		void RefreshPriority()
		{
			bool foundPriority = false;

			// set priority to what is active or waiting, if any
			foreach (RequestPriority p in allPriorities)
			{
				if (activeRequests.Any(r => r.Priority == p))
				{
					ChangePriority(p);
					foundPriority = true;
					break;
				}
				else if (unstartedRequests.Any(r => r.Priority == p))
				{
					ChangePriority(p);
					foundPriority = true;
					break;
				}
			}

			// drop to lowest priority if idle
			if (!foundPriority)
			{
				ChangePriority(lowestPriority);
			}
		}
	}
}
