/*
 * Formats a typed redeem code into dash-separated groups of four and sends it over SmartFox as a
 * REDEEM_CODE extension request. Redeem registers a response listener and keeps the connection and
 * callback. OnCodeRedeem handles the matching response, removes the listener, records Success and
 * passes the server's message to the callback.
 */
using System.Text.RegularExpressions;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities.Data;
using System;

[System.Serializable]
public class CodeRedeemer {
    public UILabel redeemLabel;
    public UIInput redeemcodeInput;

    private SmartFox sf;
    private Action<string> onComplete;

    private bool success = false;
    public bool Success {
        get { return success; }
    }

    public void Format() {
        var noDash = redeemcodeInput.value.Replace("-", "");
        var shouldAppendDash = (noDash.Length % 4 == 0) && (Utils.GetLast(redeemcodeInput.value, 1) == "-");

        // Splitting on a capturing group yields each four-character chunk with empty strings
        // between them, and those empties are dropped; for example, "ABCDEFGHIJ" becomes
        // "ABCD-EFGH-IJ".
        redeemcodeInput.value = string.Join("-", Regex.Split(noDash, "(.{" + 4 + "})").Where(s => s.Length > 0).ToArray());

        // Keeps a trailing dash when the characters fill whole groups of four, so "ABCD-" stays
        // "ABCD-".
        if (shouldAppendDash) {
            redeemcodeInput.value += "-";
        }
    }

    public void Redeem(SmartFox sf, Action<string> onComplete) {
        // The code is read from the label's text, and an empty one reports a prompt without
        // sending anything.
        var redeemCode = redeemLabel.text;

        if (string.IsNullOrEmpty(redeemCode)) {
            if (onComplete != null) {
                onComplete("Please enter a code.");
            }

            return;
        }

        redeemCode = redeemCode.Trim();

        this.sf = sf;
        this.onComplete = onComplete;

        SFSObject parameters = new SFSObject();
        parameters.PutUtfString("CODE", redeemCode);
        this.sf.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnCodeRedeem);
        this.sf.Send(new ExtensionRequest("REDEEM_CODE", parameters));
    }

    void OnCodeRedeem(BaseEvent evt) {
        string cmd = (string)evt.Params["cmd"];
        var parameters = (SFSObject)evt.Params["params"];

        // Responses for other commands are ignored and leave the listener in place.
        if (cmd == "REDEEM_CODE") {
            sf.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnCodeRedeem);

            var resultCode = parameters.GetUtfString("RESULT_CODE");
            success = (resultCode == "OK");

            UnityEngine.Debug.Log("[REDEEM] Code redemption success: " + Success);

            if (onComplete != null) {
                onComplete(parameters.GetUtfString("RESULT_MESSAGE"));
            }
        }
    }
}
