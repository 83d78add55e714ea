/*
 * Sends the batched elements as UPDATE_USER_TRANSACTION. On success, each returned outcome is
 * rebuilt as a transaction element and applied on the client.
 */
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Core;
using UnityEngine;

public class UpdateUserTransaction : Transaction
{
    protected override string Id
    {
        get
        {
            return "UPDATE_USER_TRANSACTION";
        }
    }

    // --- Construction -------------------

    public UpdateUserTransaction(SmartFox sf, System.Action<TransactionResponse> onResponse, string debugName)
        : base(sf, onResponse, debugName)
    {
    }

    // --- Transaction request -------------------
    protected override TransactionResponse ProcessResponse(SFSObject evtParams)
    {
        TransactionResponse response = base.ProcessResponse(evtParams);

        if ( !response.Success )
        {
            Debug.LogError("[Transactions] Server-side processing of transaction=" + DebugName+ " failed!");
            return response;
        }

        ISFSArray outcomesSfsArr = evtParams.GetSFSArray("outcomes");

        // A successful reply with no outcomes is still reported as a success.
        if ( outcomesSfsArr == null )
            return response;

        string debug = "Received server response to transaction=" + DebugName + ", outcomes=" + outcomesSfsArr.Count;
		for (int i = 0; i < outcomesSfsArr.Count; ++i)
        {
            ISFSObject obj = outcomesSfsArr.GetSFSObject(i);

            if ( obj == null )
                continue;

            TransactionElement transElem = TransactionElement.CreateFromSFSObject(obj);

            if ( transElem == null )
                continue;

            // The element's own result is not checked and does not change response.Success. An
            // outcome whose type CreateFromSFSObject does not support throws out of this loop, so
            // the outcomes after it are not applied.
            transElem.Apply(obj);

            debug += "\n" + transElem;
        }

        // Logged once after the loop, with one line for each applied outcome.
        Log.TrackInfo("Transactions", debug);

        return response;
    }
}
