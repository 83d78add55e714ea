/*
 * Met whenever the quest manager reports a side-quest slot available; it only forwards that flag.
 */
using UnityEngine;

namespace InteractionSystem.Conditions
{
    public class ConditionQuestSideSlotFree : Condition {

        protected override bool conditionMetImpl
        {
            get
            {
                return QuestSystem.QuestManager.Instance.IsSideQuestSlotAvailable;   
            }
        }
    }
}
