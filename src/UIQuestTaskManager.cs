using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIQuestTaskManager : MonoBehaviour
{
    public List<UIQuestTask> tasks;

    /// <summary>
    /// Runs as a coroutine so each row appears 0.1 seconds after the previous one. Unity refuses to
    /// start a coroutine on an inactive object.
    /// </summary>
    public void Populate(QuestSystem.Quest quest)
    {
        StartCoroutine(PopulateCR(quest));
    }

    private IEnumerator PopulateCR(QuestSystem.Quest quest)
    {
        // A completed quest leaves every task row untouched.
        if (quest.IsCompleted) yield break;

        if (quest.QuestType == QuestSystem.QuestType.MAIN)
        {
            //if it's a main quest, the list of tasks is the subtasks.
            //we only append the condition to the desc for the first task with not completed.
            var setActiveTask = false;
            var descriptions = quest.CurrentTask.Descriptions;
            // Descriptions beyond the number of assigned task widgets are dropped.
            for (var i = 0; i < descriptions.Count && i < tasks.Count; i++)
            {
                //sub-task wait for each other
                yield return new WaitForSeconds(.1f);
                tasks[i].gameObject.SetActive(true);
                tasks[i].Populate(descriptions[i]);

                // Only the first incomplete description gets the current task's condition texts
                // appended, each preceded by a space.
                if (!setActiveTask && !descriptions[i].IsComplete)
                {
                    setActiveTask = true;
                    foreach (var condition in quest.CurrentTask.conditions)
                    {
                        tasks[i].AppendTextToDescription(" " + condition.GetAppendText());
                    }
                }
            }
        }
        else if (quest.QuestType == QuestSystem.QuestType.SIDE)
        {
            for (var i = 0; i < quest.conditions.Count && i < tasks.Count; i++)
            {
                //condition wait for each other
                yield return new WaitForSeconds(.1f);
                tasks[i].gameObject.SetActive(true);
                tasks[i].Populate(quest.conditions[i]);
            }
        }
    }
}
