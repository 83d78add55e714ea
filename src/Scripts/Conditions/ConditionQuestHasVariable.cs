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
                return QuestSystem.QuestManager.Instance.MainQuest.Variables.ContainsKey(Variable);        
            }
        }
    }
}
