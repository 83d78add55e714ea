/*
 * Met when the condition manager reports the quest keyed QuestKey as started.
 */
using UnityEngine;

namespace InteractionSystem.Conditions
{
    public class ConditionQuestSideStarted : Condition
    {
        public string QuestKey;

        protected override bool conditionMetImpl
        {
            get
            {
                return ConditionManager.Instance.IsQuestStarted( QuestKey );
            }
        }
    }
}
