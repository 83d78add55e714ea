/*
 * Defines transaction elements, the response type, and the transaction request that batches
 * elements for the server. Each element serialises itself with a "type" tag, and
 * CreateFromSFSObject reads that tag to get a fresh element from the owning manager. A Transaction
 * keeps every added element twice: as an object, and in serialised form in the "elements" array of
 * its request variables. Success is taken from RESULT_CODE.
 */
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Entities.Data;


public abstract class TransactionElement
{
    public abstract string ElementType { get; }

    // --- Transaction element -------------------
    public abstract bool Apply(ISFSObject obj);

    public virtual ISFSObject ToSFSObject()
    {
        SFSObject sfsObj = new SFSObject();

        // CreateFromSFSObject switches on this tag, so a subclass can be rebuilt from server data
        // only if its Type constant has a case there.
        sfsObj.PutUtfString("type", ElementType);

        return sfsObj;
    }

    public virtual bool IsSupersededBy(TransactionElement e)
    {
        return false;
    } 

    // --- Static utility methods-------------------

    public static TransactionElement CreateFromSFSObject(ISFSObject obj)
    {

        if ( obj == null )
            return null;

        string transType = obj.GetUtfString("type");

        TransactionElement transElem;

        switch (transType)
        {
            case UpdateUserItemElement.Type:

                // The returned element has not been applied yet; the caller must still pass the
                // same object to Apply.
                transElem = Item.ItemManager.Instance.CreateUpdateItemTransactionElement();
                break;
            case AddUserItemPackageElement.Type:
                
                transElem = Item.ItemManager.Instance.CreateAddPackageTransactionElement();
                break;
            case UpdateUserQuestElement.Type:
                
                transElem = QuestSystem.QuestManager.Instance.CreateUpdateQuestTransactionElement();
                break;
            case UpdateUserRoomElement.Type:
                
                transElem = InteractionSystem.Manager.PropManager.Instance.CreateUpdateRoomTransactionElement();
                break;
            case MembershipNeededPromptElement.Type:
                
                transElem =  GameCore.Instance.CreateMembershipNeededTransactionElement();
                break;
            // An unknown or missing type throws instead of returning null, so a null result only
            // ever means a null input.
            default:
                throw new System.NotSupportedException(@"Transaction element type " + obj.GetUtfString("type") + @" is not supported");
        }

        return transElem;
    }
}

public struct TransactionResponse
{
    public bool Success { get; private set; }

    public Transaction Transaction { get; private set; }

    // --- Construction -------------------

    public TransactionResponse(bool success, Transaction transaction)
    {
        this.Success = success;
        this.Transaction = transaction;
    }
}

public abstract class Transaction : TAExtensionRequest<TransactionResponse>
{
    /// <summary>
    /// tElements and elements stay index-aligned: every add and every removal changes both lists at
    /// the same position.
    /// </summary>
    private readonly List<TransactionElement> tElements;
    private readonly ISFSArray elements;

    public int ElementCount
    {
        get
        {
            return elements.Count;
        }
    }

    public IEnumerable<TransactionElement> Elements
    {
        get
        {
            return tElements;
        }
    }

    public string DebugName { get; private set; }

    public long SizeInBytes { get; private set; }

    /// <summary>
    /// Delegate type for an extra response handler.
    /// </summary>
    public delegate void ExtraResponseHandler();

    /// <summary>
    /// Extra response handler.
    /// </summary>
    public event ExtraResponseHandler OnExtraResponse = delegate { };

    // --- Construction -------------------

    public Transaction(SmartFox sf, System.Action<TransactionResponse> onResponse, string debugName)
        : base(sf, response => onResponse(response))
    {
        // Replaces the handler stored by the base constructor, so OnExtraResponse fires after the
        // caller's handler on every response.
        this.onResponse = response =>
        {
            onResponse(response);
            OnExtraResponse();
        };

        tElements = new List<TransactionElement>();
        elements = new SFSArray();

        SizeInBytes = 0;

        Vars.PutSFSArray("elements", elements);

        DebugName = debugName;
    }

    // --- Elements -------------------

    public void RemoveAnySupersededBy(TransactionElement e)
    {
        // Removing at i shifts the next element down, so i is stepped back to test it. Example:
        // with [A,B,C] where A and B are superseded, A is removed, i returns to 0, B is removed,
        // then C is tested. Call this before AddElement(e), not after: the quest and room elements
        // count an element with their own key as superseding, so e itself would be removed if it
        // were already added.
        for ( int i = 0; i < tElements.Count; ++i )
        {
            TransactionElement testElem = tElements[i];

            if ( testElem == null )
                continue;

            if ( testElem.IsSupersededBy(e) )
            {
                tElements.RemoveAt(i);
                elements.RemoveElementAt(i);

                if ( tElements.Count == 0 )
                    break;

                --i;
            }
        }
    }

    public bool AddElement(TransactionElement e)
    {
        if ( e == null )
            return false;

        // A null serialisation means the element has nothing to send, so it is neither stored nor
        // counted.
        ISFSObject sfsElem = e.ToSFSObject();

        if ( sfsElem == null )
            return false;

        tElements.Add(e);
        elements.AddSFSObject(sfsElem);

        return true;
    }

    // --- Transaction request -------------------
    protected override TransactionResponse ProcessResponse(SFSObject evtParams)
    {
        return new TransactionResponse(IsResponseOk(evtParams), this);
    }
}
