/*
 * Scans every item definition in the PostmansPage category. It is satisfied by the first page that
 * the user does not currently hold and whose linked quest, named by the definition's "qkey"
 * detail, has user status H. Pages the user already holds are skipped. So are pages whose quest
 * key finds no quest.
 */
using Item;
using QuestSystem;
using System.Collections.Generic;

namespace InteractionSystem.Conditions
{
    public class ConditionHasJournalPage : Condition
    {
        protected override bool conditionMetImpl
        {
            get
            {
                List<ItemDefn> itemsOfCategory = ItemManager.FilterItemDefinitionsByCategory(ItemManager.Instance.ItemDefinitionsToList(), ItemCategory.PostmansPage);
                bool hasPage = false;
                for (int i = 0; i < itemsOfCategory.Count; i++)
                {
                    var itemDef = itemsOfCategory[i];
                    var item = ItemManager.Instance.GetUserItem(itemDef.key);
                    // Only unheld pages go on to the quest check, so one held page never makes the
                    // result true by itself.
                    if (item == null || item.Count <= 0)
                    {
                        string questKey = itemDef.details.GetString("qkey");
                        var quest = QuestManager.Instance.GetQuest(questKey);
                        if (quest != null)
                        {
                            if (quest.UserStatus.Equals(Quest.QuestStatus.H))
                            {
                                hasPage = true;
                                break;
                            }
                        }
                    }
                }

                return hasPage;
            }
        }
    }
}
