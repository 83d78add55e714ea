/*
 * Counts activity events and, on each Flush, reports events per minute for the period since the
 * previous Flush. Each report is tagged with the quest and task given at that previous Flush. The
 * first Flush only starts a period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tracking
{
	public class ActivityTracker : MonoBehaviour
	{
		private Dictionary<ActivityType, int> activityCounts = new Dictionary<ActivityType, int>();

		private string questKey;
		private string questTaskKey;
		private bool isInit;
		private DateTime flushTime;

		public void OnActivity(ActivityType type)
		{
			int count;
			// A type not yet in the dictionary starts at 1.
			activityCounts[type] = (activityCounts.TryGetValue(type, out count) ? count : 0) + 1;
		}

		public void Flush(DateTime time, string questKey, string questTaskKey)
		{
			if (isInit)
			{
				float minutes = (float)(time - flushTime).TotalMinutes;
				// Uses the stored quest keys of the period that is ending, not the ones passed in.
				var e = new Plist { { "quest", this.questKey }, { "questTask", this.questTaskKey } };
				foreach (var actType in activityCounts)
				{
					string name = actType.Key.ToString();
					// For example, 6 events over 3 minutes reports 2; a zero-length period reports
					// 0 rather than dividing by zero.
					float t = Mathf.Approximately(minutes, 0) ? 0 : actType.Value / minutes;
					e.Add(name, t);
					Log.TrackGA("ActivityPerMinute:" + name + ":" + this.questKey + ":" + this.questTaskKey, t);
				}

				Log.TrackEvent("ActivityPerMinute", e);
			}
			else
				isInit = true;

			activityCounts.Clear();
			// Every ActivityType is reset to 0, so the next report includes activities that never
			// happened.
			foreach (ActivityType activity in Enum.GetValues(typeof(ActivityType)).Cast<ActivityType>())
				activityCounts[activity] = 0;

			flushTime = time;
			this.questKey = questKey;
			this.questTaskKey = questTaskKey;
		}
	}
}
