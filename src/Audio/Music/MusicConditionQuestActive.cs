/*
 * Counts as met while a given quest is active, or while a given task of that quest is active and
 * not completed. The current quest list is checked once when QuestManager is ready, and quest and
 * task events keep the state up to date after that.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuestSystem;

public class MusicConditionQuestActive : MusicCondition
{
    public string questKey = "";
    public string taskKey = "";

    protected override void Initialise()
    {
        StartCoroutine(WaitForQuests());
    }

    IEnumerator WaitForQuests()
    {
        while (!QuestManager.Instance.Ready)
        {
            yield return null;
        }

        // With an empty questKey nothing is checked or subscribed, and Initialised is never set.
        if (questKey != "")
		{
            for(int i = 0; i < QuestManager.Instance.activeQuests.Count; i++)
			{
                Quest activeQuest = QuestManager.Instance.activeQuests[i];
                if(questKey == activeQuest.key)
				{
                    // Without a taskKey, the quest being active is enough.
                    if(taskKey == "")
					{ 
                        TriggerConditionMet();
                        break;
                    }
                    else
					{
                        for(int j = 0; j < activeQuest.userTasks.Count; j++)
						{
                            QuestTask task = activeQuest.userTasks[j];
							if (task.key == taskKey)
							{
								// A completed task leaves the condition untriggered.
								if (task.IsCompleted)
								{
									// Task already completed. Do nothing.
								}
								else
								{
									TriggerConditionMet();
								}
                                break;
							}
						}

                        // Scanning stops after the first matching quest, whether or not the task
                        // was found in it.
                        break;
                    }
                }
			}

			QuestManager.Instance.onQuestStart += QuestStarted;
            QuestManager.Instance.onQuestDrop += QuestDropped;
            // Task events are only subscribed when a task is named.
            if (taskKey != "")
			{
                QuestManager.Instance.onQuestTaskStart += TaskStarted;
                QuestManager.Instance.onQuestTaskComplete += TaskCompleted;
            }
			
			base.Initialise();
		}
    }

    /// <summary>
    /// In task mode, starting the quest is not enough; TaskStarted does the triggering.
    /// </summary>
    void QuestStarted(Quest quest)
	{
        if(questKey == quest.key)
		{
            if(taskKey == "")
			{
                TriggerConditionMet();
            }
		}
	}

    /// <summary>
    /// Dropping the quest fails the condition in both modes.
    /// </summary>
    void QuestDropped(Quest quest)
	{
        if(questKey == quest.key)
		{
            TriggerConditionFail();
		}

	}

    void TaskStarted(Quest quest, QuestTask task)
	{
        if(questKey == quest.QuestKey && taskKey == task.key)
		{
            TriggerConditionMet();
		}
	}

    void TaskCompleted(Quest quest, QuestTask task)
	{
        if(questKey == quest.QuestKey && taskKey == task.key)
		{
            StartCoroutine(TaskCompletedCoroutine());
		}
	}

    /// <summary>
    /// The failure is sent one frame later.
    /// </summary>
    IEnumerator TaskCompletedCoroutine()
	{
        // Wait a frame, to ensure if we moved onto a quest the trigger condition didn't get overridden immediately.
        yield return null;

        TriggerConditionFail();
    }

    private void OnDestroy()
    {
        // Unsubscribes only if the QuestManager still exists, and removes the same handlers that
        // were added.
        if (QuestManager.IsCreated)
        {
            QuestManager.Instance.onQuestStart -= QuestStarted;
            QuestManager.Instance.onQuestDrop -= QuestDropped;
            if (taskKey != "")
            {
                QuestManager.Instance.onQuestTaskStart -= TaskStarted;
                QuestManager.Instance.onQuestTaskComplete -= TaskCompleted;
            }
        }
    }
}
