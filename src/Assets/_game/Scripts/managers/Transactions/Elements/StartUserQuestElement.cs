/*
 * Transaction element for starting a quest. The quest is identified by QUEST_KEY in both outgoing
 * data and server outcomes, and the key is resolved through QuestManager.
 */
using System;
using QuestSystem;
using Sfs2X.Entities.Data;

public class StartUserQuestElement : GenericTransactionElement<Quest>
{
    public const string Type = "START_USER_QUEST";

    // --- Construction -------------------

    public override string ElementType
    {
        get
        {
            return Type;
        }
    }

    public StartUserQuestElement(OnApplyHandler<Quest> onApplyHandler)
        : base(onApplyHandler)
    {
    }

    // --- Transaction element -------------------
    // A server outcome: QUEST_KEY of a quest the quest manager knows.
    public override bool Apply(ISFSObject obj)
    {
        Quest quest = QuestManager.Instance.GetQuest(obj.GetUtfString("QUEST_KEY"));
        // An unknown key returns false without reaching the handlers, so Obj keeps its previous
        // value.
        return quest != null && Apply(quest);
    }

    public override ISFSObject ToSFSObject()
    {
        ISFSObject sfsobj = base.ToSFSObject();

        // Returning null here keeps Transaction.AddElement from queuing an element that never
        // received a quest.
        if ( Obj == null )
            return null;

        sfsobj.PutUtfString("QUEST_KEY", Obj.QuestKey);

        return sfsobj;
    }

    public override string ToString()
    {
        return string.Format("[{0}: Key={1}]", ElementType, Obj == null ? "null" : Obj.QuestKey);
    }
}
