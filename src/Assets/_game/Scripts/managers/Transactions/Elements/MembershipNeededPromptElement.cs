using System;

/// <summary>
/// Outcome element carrying a prompt message. When sent, it holds only its type.
/// </summary>
public class MembershipNeededPromptElement : GenericTransactionElement<string>
{
    public const string Type = "MEMBERSHIP_NEEDED";

    // --- Construction -------------------

    public override string ElementType
    {
        get
        {
            return Type;
        }
    }

    public MembershipNeededPromptElement(OnApplyHandler<string> onApplyHandler)
        : base(onApplyHandler)
    {
    }

    // --- Transaction element -------------------

    // A server outcome: MESSAGE, the text to show with the membership prompt.
    public override bool Apply(Sfs2X.Entities.Data.ISFSObject obj)
    {
        return Apply(obj.GetUtfString("MESSAGE"));
    }
}
