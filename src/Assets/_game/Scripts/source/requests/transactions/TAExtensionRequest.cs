/*
 * Base for a SmartFox extension request that sends Vars under the command Id and waits for the
 * reply with the same command. Send subscribes to extension responses before sending. The first
 * response whose cmd matches Id unsubscribes the listener, is turned into T by the subclass, and
 * is handed to onResponse; then the request state is cleared.
 */
using System;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;

public abstract class TAExtensionRequest<T>
{
    private const string ResultCodeResponseParameter = "RESULT_CODE";
    private const string ResultMessageResponseParameter = "RESULT_MESSAGE";

    private const string ResultCodeOk = "OK";

    private SmartFox sf;

    protected Action<T> onResponse;

    private SFSObject evtParams;

    protected abstract string Id { get; }

    protected abstract T ProcessResponse(SFSObject evtParams);

    protected SFSObject Vars { get; private set; }

    // --- Construction -------------------

    public bool IsAbleToSend
    {
        get
        {
            return sf != null && sf.IsConnected;
        }
    }

    public TAExtensionRequest(SmartFox sf, Action<T> onResponse)
    {
        this.sf = sf;
        this.onResponse = onResponse;

        Vars = new SFSObject();
    }

    // --- Event handlers -------------------

    private void OnServerResponse(BaseEvent evt)
    {
        // A response for any other command leaves the listener in place, so the request keeps
        // waiting.
        if ( !IsResponseValid(evt) )
            return;

        T response = ProcessResponse(evtParams);

        if ( onResponse != null )
            onResponse(response);

        // After this, onResponse is null and Vars is empty, so sending the same instance again
        // sends no variables and notifies no handler.
        Cleanup();
    }

    private bool IsResponseValid(BaseEvent evt)
    {
        string cmd = (string) evt.Params["cmd"];
	    // Stored even when cmd does not match; only a matching response goes on to
	    // ProcessResponse.
	    evtParams = (SFSObject) evt.Params["params"];

        evtParams.GetKeys();

        if ( cmd != Id )
            return false;

        sf.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnServerResponse);

        return true;
    }

    private void Cleanup()
    {
        onResponse = null;
        evtParams = null;
        Vars = new SFSObject();
    }

    protected bool IsResponseOk(SFSObject evtParams)
    {
        // Any code other than "OK" counts as failure and is logged together with RESULT_MESSAGE.
        bool responseOk = evtParams.GetUtfString(ResultCodeResponseParameter) == ResultCodeOk;

        if ( !responseOk )
            Debug.LogError("[Requests] " + Id + " failed, error=" + evtParams.GetUtfString(ResultMessageResponseParameter));

        return responseOk;
    }

    // --- Sending request -------------------

    public bool Send(Room room = null)
    {
        // Returns false without subscribing when there is no connection.
        if ( sf == null || !sf.IsConnected )
            return false;

        sf.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnServerResponse);

        Vars.DoSendLimitCheck("[Requests] " + Id);

        sf.Send(new ExtensionRequest(Id, Vars, room));

        return true;
    }
}
