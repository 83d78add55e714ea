/*
 * Met when a main quest exists and its Variables map has the key Variable; with no main quest the
 * result is false.
 */
using UnityEngine;
using QuestSystem;

namespace InteractionSystem.Conditions
{
    public class ConditionQuestHasVariable : Condition
    {
        public string Variable;

        protected override bool conditionMetImpl
        {
            get
            {
                var mainQuest = QuestSystem.QuestManager.Instance.MainQuest;
                return mainQuest != null && mainQuest.Variables.ContainsKey(Variable);        
            }
        }
    }
}
