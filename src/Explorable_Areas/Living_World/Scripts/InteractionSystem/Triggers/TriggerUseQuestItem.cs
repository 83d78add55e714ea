/*
 * TriggerImpl only logs that a quest item was used; the conditions and actions on the object do
 * the rest.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerUseQuestItem : Trigger
    {
        public bool ShowWrongItemDialogue = true;

        protected override void TriggerImpl(InteractionContext context = null)
        {
            Debug.Log("Quest item used");
        }
    }
}
