/*
 * Met when the quest that the quest manager finds for QuestKey reports itself completed.
 */
using UnityEngine;
using QuestSystem;

namespace InteractionSystem.Conditions
{
    public class ConditionQuestMainCompleted : Condition
    {
        public string QuestKey;

        protected override bool conditionMetImpl
        {
            get
            {
                return CheckQuestCompleted();  
            }
        }

        private bool CheckQuestCompleted() 
        {
            Quest qq = QuestManager.Instance.GetQuest(QuestKey);
            // An unknown key yields no quest, which counts as not completed.
            if (qq == null)
                return false;
            
            return qq.IsCompleted;
        }
    }
}
