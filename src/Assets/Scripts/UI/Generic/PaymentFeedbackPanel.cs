/*
 * Panel shown after a successful payment. PaymentPanel writes the returned transaction id into
 * this label.
 */
using UnityEngine;

public class PaymentFeedbackPanel : UIGamePanel {
    public UILabel transactionId;
}
