/*
 * Met when the main quest's current task key equals TaskKey.
 */
using UnityEngine;
using QuestSystem;

namespace InteractionSystem.Conditions
{
    public class ConditionQuestTask : Condition
    {
        public string TaskKey;

        protected override bool conditionMetImpl
        {
            get
            {
                // Without a main quest there is no current task to compare, so the condition is
                // false.
                if (QuestSystem.QuestManager.Instance.MainQuest == null)
                    return false;
                
                return QuestSystem.QuestManager.Instance.MainQuest.CurrentTask.key == TaskKey;   
            }
        }
    }
}
