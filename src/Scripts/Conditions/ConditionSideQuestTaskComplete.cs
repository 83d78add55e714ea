/*
 * Met when the side-quest condition whose key equals TaskKey is met. The matching QuestCondition
 * is searched for across active side quests when the component is enabled, and again on each check
 * while none is cached. Once it is found it is kept for later checks.
 */
using UnityEngine;
using QuestSystem;

namespace InteractionSystem.Conditions
{
    public class ConditionSideQuestTaskComplete : Condition
    {
        public string TaskKey;
        private QuestCondition givenTask;

        void OnEnable() {
            findTasks();
        }

        private void findTasks() 
        {
            var quests = QuestManager.Instance.FindActiveSidequests();
            foreach (Quest q in quests)
            {

                foreach (QuestCondition qT in q.conditions)
                {
                    // The loop does not break, so if several active side quests hold the key, the
                    // last one scanned is kept.
                    if (qT.key.Equals(TaskKey))
                    {
                        givenTask = qT;
                    }
                }
            }
        }

    	protected override bool conditionMetImpl {
            get {
                if (QuestManager.Instance == null)
                    return false;

                if (givenTask == null)
                    findTasks();

                if (givenTask != null) 
                {
                    return givenTask.IsMet;
                }
                return false;
            }
        }
    }
}
