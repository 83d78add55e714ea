/*
 * When fired with ConsumeAether set, lowers the user's CUR_Aether count by AmountNeeded and raises
 * an AetherUsed quest event carrying that amount. Nothing is changed if the user holds no such
 * item.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerUseAether : Trigger
    {
        public bool ConsumeAether = true;
        public int AmountNeeded = 1;

        protected override void TriggerImpl(InteractionContext context)
        {
            Debug.Log("TRIGGER IMPL called for Use Aether " + AmountNeeded);
            if (ConsumeAether)
            {
                var userItem = Item.ItemManager.Instance.GetUserItem("CUR_Aether");
                if (userItem!=null)
                {
                    // Writes the new absolute count: 5 held with 1 needed writes 4.
                    Item.ItemManager.Instance.UpdateItem("CUR_Aether", userItem.Count - AmountNeeded);
                 
                    QuestSystem.QuestEvent questEvent = new QuestSystem.QuestEvent("AetherUsed");
                    questEvent.parameters["amount"] = AmountNeeded;
                    QuestSystem.QuestManager.Instance.ProcessEvent(questEvent);
                }

            }
        }
    }
}
