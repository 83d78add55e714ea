/*
 * Transaction element for a quest's user progress. Apply rebuilds a UserQuest from a QUEST_CHANGE
 * outcome, and ToSFSObject writes the quest's current status and details. IsSupersededBy lets a
 * transaction keep only the newest update for each quest key.
 */
using System;
using QuestSystem;
using Sfs2X.Entities.Data;

public class UpdateUserQuestElement : GenericTransactionElement<UserQuest>
{
    public const string Type = "UPDATE_USER_QUEST";

    // --- Construction -------------------

    public override string ElementType
    {
        get
        {
            return Type;
        }
    }

    public UpdateUserQuestElement(OnApplyHandler<UserQuest> onApplyHandler)
        : base(onApplyHandler)
    {
    }

    // --- Transaction element -------------------
    // A server outcome: QUEST_CHANGE {QUEST_KEY, STATUS, DETAILS} for a quest the quest manager knows.
    public override bool Apply(ISFSObject obj)
    {
        ISFSObject change = obj.GetSFSObject("QUEST_CHANGE");
        Quest quest = change == null ? null : QuestManager.Instance.GetQuest(change.GetUtfString("QUEST_KEY"));
        if ( quest == null )
            return false;

        // DETAILS may arrive as a string or an array. It is rewrapped under DETAILS in a new
        // object so UserQuest.FromUserSFSObject can read it as user data. STATUS is not read here.
        SFSObject details = new SFSObject();
        details.PutUtfString("DETAILS", change.GetUtfStringOrArray("DETAILS"));
        UserQuest userQuest = new UserQuest(quest);
        userQuest.FromUserSFSObject(details);

        return Apply(userQuest);
    }

    public override ISFSObject ToSFSObject()
    {
        ISFSObject sfsobj = base.ToSFSObject();

        if ( Obj == null || Obj.quest == null )
            return null;

        // The status and details come from Obj.quest, not from the UserQuest wrapper itself.
        ISFSObject changeSfsObj = UserQuest.ToSFSQuestChange(Obj.quest.QuestKey,
            (UserQuest.QuestStatus) Obj.quest.UserStatus, Obj.quest.ToUserDetails());

        if ( changeSfsObj == null )
            return null;

        sfsobj.PutSFSObject("QUEST_CHANGE", changeSfsObj);

        return sfsobj;
    }

    public override bool IsSupersededBy(TransactionElement e)
    {
        bool baseResult = base.IsSupersededBy(e);

        if ( Obj == null || Obj.quest == null )
            return baseResult;

        UpdateUserQuestElement updateUserQuestElement = e as UpdateUserQuestElement;

        if ( updateUserQuestElement == null || updateUserQuestElement.Obj == null || updateUserQuestElement.Obj.quest == null )
            return baseResult;

        // A later element for the same quest key replaces this one. Elements of other types, or
        // elements without a quest, fall back to the base result, which is false.
        return updateUserQuestElement.Obj.quest.QuestKey == Obj.quest.QuestKey;
    }
}
