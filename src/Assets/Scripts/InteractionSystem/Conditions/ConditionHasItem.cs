/*
 * Satisfied when the user holds the item stored under ItemKey; a missing user item, or a count of
 * zero or less, fails the check.
 */
using UnityEngine;
using Item;
using QuestSystem;

namespace InteractionSystem
{
    namespace Conditions
    {
        public class ConditionHasItem : Condition
        {
            public string ItemKey;

            protected override bool conditionMetImpl
            {
                get
                {
                    var item = ItemManager.Instance.GetUserItem(ItemKey);
                    return item != null && item.Count > 0;
                }
            }
        }
    }
}
