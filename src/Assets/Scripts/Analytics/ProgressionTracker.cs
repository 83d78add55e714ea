/*
 * Collects progression analytics for one logged-in player: a game session, crafting and wardrobe
 * sessions tied to their panels, and timers for the current main quest and task. Quest events from
 * QuestManager and panel show/hide events drive these trackers and emit quest and task events. The
 * current main quest and task keys are stored per user in PlayerPrefs, so StartSession can resume
 * the timers and EndSession can pause them across app runs. The ActivityTracker is flushed at task
 * boundaries, at session edges and once a minute. StartSession sets the user id, so it has to run
 * before the handlers produce keyed data.
 */
using System;
using QuestSystem;
using UnityEngine;

namespace Tracking
{
    public class ProgressionTracker : MonoBehaviour
    {
        /// <summary>
        /// Set only by StartSession. It keys the persisted quest state and is passed to every
        /// session and timer start, so anything that runs before StartSession uses a null id.
        /// </summary>
        private string userId;

        private TrackableSession gameSession;
        private TrackableSession craftingSession;
        private TrackableSession wardrobeSession;
        private TrackableTimer questTimer;
        private TrackableTimer questTaskTimer;
        private ActivityTracker activity;

        /// <summary>
        /// The main quest key is persisted per user. When nothing is stored, the getter returns a
        /// fixed default key, so a new user gets the quest timer started in StartSession.
        /// </summary>
        private string CurrentQuestKey
        {
            get { return PlayerPrefs.GetString("Tracking.ProgressionTracker.CurrentQuestKey." + userId, "MQ01_LukasTutorial"); }
            set { PlayerPrefs.SetString("Tracking.ProgressionTracker.CurrentQuestKey." + userId, value); }
        }

        /// <summary>
        /// The key of the running main-quest task, persisted per user. It is null when nothing is
        /// stored, which StartSession and EndSession treat as no task in progress.
        /// </summary>
        private string CurrentQuestTaskKey
        {
            get { return PlayerPrefs.GetString("Tracking.ProgressionTracker.CurrentQuestTaskKey." + userId, null); }
            set { PlayerPrefs.SetString("Tracking.ProgressionTracker.CurrentQuestTaskKey." + userId, value); }
        }

        /// <summary>
        /// This runs inside AddComponent, so the subscriptions exist before TrackingManager calls
        /// StartSession. Each panel manager created later gets the show and hide handlers through
        /// OnCreate.
        /// </summary>
        private void Awake()
        {
            gameSession = new TrackableSession("Game");
            craftingSession = new TrackableSession("Crafting");
            wardrobeSession = new TrackableSession("Wardrobe");
            questTimer = new TrackableTimer("CurrentQuest");
            questTaskTimer = new TrackableTimer("CurrentTask");

            QuestManager.Instance.onQuestStart += HandleQuestStart;
            QuestManager.Instance.onQuestHandin += HandleQuestHandin;
            QuestManager.Instance.onQuestTaskStart += HandleQuestTaskStart;
            QuestManager.Instance.onQuestTaskComplete += HandleQuestTaskComplete;

            UIGamePanelManager.OnCreate.Subscribe(manager =>
            {
                manager.OnShow.Subscribe(HandlePanelShow);
                manager.OnHide.Subscribe(HandlePanelHide);
            });

            activity = gameObject.AddComponent<ActivityTracker>();
            StartCoroutine(FlushActivity());
        }

        /// <summary>
        /// Quest handlers are detached only while the quest manager exists. Panel handlers are
        /// detached only from the current panel manager instance.
        /// </summary>
        private void OnDestroy()
        {
            if (QuestManager.IsCreated)
            {
                QuestManager.Instance.onQuestStart -= HandleQuestStart;
                QuestManager.Instance.onQuestHandin -= HandleQuestHandin;
                QuestManager.Instance.onQuestTaskStart -= HandleQuestTaskStart;
                QuestManager.Instance.onQuestTaskComplete -= HandleQuestTaskComplete;
            }

            if (!UIGamePanelManager.Instance)
            {
                return;
            }

            UIGamePanelManager.Instance.OnShow.Unsubscribe(HandlePanelShow);
            UIGamePanelManager.Instance.OnHide.Unsubscribe(HandlePanelHide);
        }

        /// <summary>
        /// Leaving a room closes any open crafting or wardrobe session at the change time. The game
        /// session keeps running.
        /// </summary>
        public void OnRoomChange(DateTime time, string serverRoomName)
        {
            if (craftingSession.HasStarted)
            {
                craftingSession.End(time);
            }

            if (wardrobeSession.HasStarted)
            {
                wardrobeSession.End(time);
            }
        }

        public void OnActivity(ActivityType type)
        {
            activity.OnActivity(type);
        }

        /// <summary>
        /// The game session counts its nth occurrence per user. On Start, the timers reload their
        /// persisted totals, so a quest timer paused by EndSession in an earlier run continues from
        /// its stored value.
        /// </summary>
        public void StartSession(string userId, DateTime time)
        {
            this.userId = userId;
            gameSession.Start(userId, time, true);

            var questKey = CurrentQuestKey;
            var taskKey = CurrentQuestTaskKey;
            if (questKey != null)
            {
                questTimer.Start(this.userId, time);
            }

            // Without a stored task there is no task timer to resume and no task to attribute
            // activity to.
            if (taskKey == null)
            {
                return;
            }

            questTaskTimer.Start(this.userId, time);
            activity.Flush(time, questKey, taskKey);
        }

        /// <summary>
        /// Timers are paused rather than ended, so their totals stay in PlayerPrefs for the next
        /// StartSession.
        /// </summary>
        public void EndSession(DateTime time)
        {
            gameSession.End(time);
            craftingSession.End(time);
            wardrobeSession.End(time);
            questTimer.Pause(time);
            questTaskTimer.Pause(time);

            var questKey = CurrentQuestKey;
            var taskKey = CurrentQuestTaskKey;
            if (taskKey == null)
            {
                return;
            }

            activity.Flush(time, questKey, taskKey);
        }

        /// <summary>
        /// Every 60 seconds this flushes activity under the current quest and task keys. The task
        /// key may be null here. Ticks are skipped while GameCore does not exist, and the loop runs
        /// for the component's lifetime.
        /// </summary>
        private System.Collections.IEnumerator FlushActivity()
        {
            while (true)
            {
                yield return new WaitForSeconds(60f);
                if (!GameCore.IsCreated)
                {
                    continue;
                }

                activity.Flush(GameCore.Instance.CurrentTime, CurrentQuestKey, CurrentQuestTaskKey);
            }
        }

        /// <summary>
        /// Only crafting and wardrobe panels are tracked. If the panel is shown again while its
        /// session runs, Start ignores it, but the activity is still reported.
        /// </summary>
        private void HandlePanelShow(UIGamePanel panel)
        {
            var time = GameCore.Instance.CurrentTime;
            if (panel is UICraftingPanel)
            {
                craftingSession.Start(userId, time);
                OnActivity(ActivityType.CraftingStart);
            }
            else if (panel is WardrobeManagerPanel)
            {
                wardrobeSession.Start(userId, time);
                OnActivity(ActivityType.WardrobeStart);
            }
        }

        private void HandlePanelHide(UIGamePanel panel)
        {
            var time = GameCore.Instance.CurrentTime;
            if (panel is UICraftingPanel)
            {
                craftingSession.End(time);
            }
            else if (panel is WardrobeManagerPanel)
            {
                wardrobeSession.End(time);
            }
        }

        /// <summary>
        /// Only MAIN quests start the quest timer and replace the persisted key. Every quest type
        /// still emits QuestStart and a GA string of the type and key joined by colons.
        /// </summary>
        private void HandleQuestStart(Quest quest)
        {
            var time = GameCore.Instance.CurrentTime;
            if (quest.QuestType == QuestType.MAIN)
            {
                questTimer.Start(userId, time);
                CurrentQuestKey = quest.key;
            }

            Log.TrackEvent("QuestStart", new Plist
            {
                {"type", quest.QuestType.ToString()},
                {"key", quest.key},
                {"profession", StatsManager.Instance.CurrentProfression.ToString()}
            });

            Log.TrackGA("QuestInit:" + quest.QuestType + ':' + quest.key);
        }

        private void HandleQuestHandin(Quest quest)
        {
            var time = GameCore.Instance.CurrentTime;
            if (quest.QuestType == QuestType.MAIN)
            {
                // End returns -1 when the timer was never started, and that value is then reported
                // as the duration.
                var duration = questTimer.End(time);
                CurrentQuestKey = null;
                Log.TrackEvent("QuestHandin", new Plist
                {
                    {"type", quest.QuestType.ToString()},
                    {"key", quest.key},
                    {"duration", duration},
                    {"profession", StatsManager.Instance.CurrentProfression.ToString()}
                });

                Log.TrackGA("QuestHandin:" + quest.QuestType + ':' + quest.key, duration);
            }
            else
            {
                Log.TrackEvent("QuestHandin", new Plist
                {
                    {"type", quest.QuestType.ToString()},
                    {"key", quest.key},
                    {"profession", StatsManager.Instance.CurrentProfression.ToString()}
                });

                Log.TrackGA("QuestHandin:" + quest.QuestType + ':' + quest.key);
            }
        }

        /// <summary>
        /// For MAIN quests, the task timer starts and activity is flushed under the quest and new
        /// task keys before that task key is persisted.
        /// </summary>
        private void HandleQuestTaskStart(Quest quest, QuestTask task)
        {
            var time = GameCore.Instance.CurrentTime;
            if (quest.QuestType == QuestType.MAIN)
            {
                questTaskTimer.Start(userId, time);
                activity.Flush(time, quest.key, task.key);
                CurrentQuestTaskKey = task.key;
            }

            Log.TrackEvent("QuestTaskStart", new Plist
            {
                {"type", quest.QuestType.ToString()},
                {"key", quest.key},
                {"taskKey", task.key}
            });

            Log.TrackGA("QuestTaskStart:" + quest.QuestType + ':' + quest.key + ':' + task.key);
        }

        private void HandleQuestTaskComplete(Quest quest, QuestTask task)
        {
            var time = GameCore.Instance.CurrentTime;
            if (quest.QuestType == QuestType.MAIN)
            {
                // Clearing the key makes a later EndSession skip its flush and a later
                // StartSession skip the task timer.
                var duration = questTaskTimer.End(time);
                CurrentQuestTaskKey = null;
                Log.TrackEvent("QuestTaskComplete", new Plist
                {
                    {"type", quest.QuestType.ToString()},
                    {"key", quest.key},
                    {"taskKey", task.key},
                    {"duration", duration}
                });

                Log.TrackGA("QuestTaskComplete:" + quest.QuestType + ':' + quest.key + ':' + task.key, duration);
            }
            else
            {
                Log.TrackEvent("QuestTaskComplete", new Plist
                {
                    {"type", quest.QuestType.ToString()},
                    {"key", quest.key},
                    {"taskKey", task.key}
                });

                Log.TrackGA("QuestTaskComplete:" + quest.QuestType + ':' + quest.key + ':' + task.key);
            }
        }
    }
}
