/*
 * Collects card details for the membership id that StoreMembership.Buy sets, checks the field
 * lengths locally, then sends the details to the SmartFox "PAYMENT" extension and waits for the
 * reply. The submit button stays disabled while the request is pending. A RESULT_CODE of "OK"
 * opens PaymentFeedbackPanel with the transaction id and hides this panel. Any other code shows
 * RESULT_MESSAGE and enables the button again.
 */
using UnityEngine;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

public class PaymentPanel : UIGamePanel {
	public int storeMembershipId;
	public UIInput cardNumber1;
	public UIInput cardNumber2;
	public UIInput cardNumber3;
	public UIInput cardNumber4;
	public UIInput expirationMonth;
	public UIInput expirationYear;
	public UIInput cvc;
	public UILabel errorFeedback;
	public UIButton submitButton;


    public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
    }

	public void Submit() {
		// These checks test only minimum lengths: each of the four card groups needs at least 4
		// characters, and the characters are not checked to be digits.
		if(cardNumber1.value.Length < 4 || cardNumber2.value.Length < 4 || cardNumber3.value.Length < 4 || cardNumber4.value.Length < 4) {
			errorFeedback.text = "Missing card number";
			return;
		}

		if(expirationMonth.value.Length < 2 || expirationYear.value.Length < 2) {
			errorFeedback.text = "Missing Expiration Date";
			return;
		}

		if(cvc.value.Length < 3) {
			errorFeedback.text = "Missing CVC";
			return;
		}

		submitButton.isEnabled = false;

		SFSObject data = new SFSObject ();
		data.PutUtfString("card_number", cardNumber1.value + cardNumber2.value + cardNumber3.value + cardNumber4.value);
		// int.Parse throws FormatException on non-digit input such as "ab", because the checks
		// above test only length.
		data.PutInt ("exp_month", int.Parse (expirationMonth.value));
		data.PutInt ("exp_year", int.Parse (expirationYear.value));
		data.PutUtfString ("card_cvc", cvc.value);
		data.PutInt ("membershipId", storeMembershipId);
		// The listener is added on each submit and removed only when a PAYMENT response arrives.
		// The disabled button prevents a second submit meanwhile.
		Singleton<GameCore>.Instance.SmartFox.AddEventListener (SFSEvent.EXTENSION_RESPONSE, OnStorePaymentSubmit);
		Singleton<GameCore>.Instance.SmartFox.Send (new ExtensionRequest ("PAYMENT", data));
	}

	void OnStorePaymentSubmit(BaseEvent evt) {
		string cmd = (string)evt.Params["cmd"];
		// EXTENSION_RESPONSE fires for every extension command, so replies to other commands are
		// ignored and the listener stays registered.
		if (cmd == "PAYMENT") {
			Singleton<GameCore>.Instance.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnStorePaymentSubmit);

			submitButton.isEnabled = true;

			SFSObject retData = (SFSObject)evt.Params["params"];
			string resultCode = retData.GetUtfString("RESULT_CODE");
			if (resultCode == "OK") {
				string transactionId = retData.GetUtfString ("transactionId");
	            PaymentFeedbackPanel paymentFeedbackPanel = UIGamePanelManager.Instance.Show<PaymentFeedbackPanel>(false);
                paymentFeedbackPanel.transactionId.text = transactionId;
                Hide();
			} else {
				string resultMessage = retData.GetUtfString("RESULT_MESSAGE");
				errorFeedback.text = resultMessage;
			}
		}
	}
}
