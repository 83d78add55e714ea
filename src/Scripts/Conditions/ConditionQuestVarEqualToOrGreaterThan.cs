/*
 * Met when the quest named by QuestKey holds variable varKey and that text, parsed as an integer,
 * is at least value; a missing variable gives false.
 */
using UnityEngine;
using QuestSystem;

namespace InteractionSystem.Conditions
{
    public class ConditionQuestVarEqualToOrGreaterThan : Condition
    {
        public string varKey;
        public string QuestKey;
        public int value;

        protected override bool conditionMetImpl
        {
            get
            {

                bool conditionMet = false;

                Quest qq = QuestManager.Instance.GetQuest(QuestKey);

                if (qq.Variables.ContainsKey(varKey))
                {
                    // Variables are stored as strings and parsed here; e.g. "7" against value 5
                    // gives 7 >= 5, so the condition is met.
                    if (int.Parse(qq.Variables[varKey].ToLower()) >= value)
                        conditionMet = true;
                }
                return conditionMet;
            }
        }
    }
}
