/*
 * Met when the current main quest's key equals QuestKey; when there is no main quest the result is
 * false.
 */
using UnityEngine;
using QuestSystem;

namespace InteractionSystem.Conditions
{
    public class ConditionQuestMain : Condition
    {
        public string QuestKey;

        protected override bool conditionMetImpl
        {
            get
            {
                if( QuestSystem.QuestManager.Instance.MainQuest != null )
                    return QuestSystem.QuestManager.Instance.MainQuest.key == QuestKey;
                return false;
            }
        }
    }
}
