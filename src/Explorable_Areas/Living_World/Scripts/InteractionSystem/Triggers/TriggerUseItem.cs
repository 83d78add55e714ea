/*
 * When fired with ConsumeItem set, removes AmountNeeded of the item passed in the interaction
 * context and plays a give sound. If the context has no item, it logs an error and consumes
 * nothing.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerUseItem : Trigger
    {
        public string ItemKey;
        public string ItemTag;
        public int AmountNeeded = 1;
        public bool ConsumeItem;
        public bool TakeVariable = true;
        public bool ShowWrongItemDialogue = true;

        protected override void TriggerImpl(InteractionContext context = null)
        {
            Debug.Log("TRIGGER IMPL called" + ItemKey);
            if (ConsumeItem)
            {
                if (context != null && context.item != null)
                {
                    // Adds a negative amount under the context item's key rather than the ItemKey
                    // field; with AmountNeeded 1, one unit is removed.
                    Item.ItemManager.Instance.AddItem(context.item.ItemKey, 0 - AmountNeeded);
                    AudioService.Instance.UI.PlayUIAudio("GiveItem");
                }
                else
                {
                    Debug.LogError("Null item context, don't know which item to consume");
                    return;
                }
            }
        }
    }
}
