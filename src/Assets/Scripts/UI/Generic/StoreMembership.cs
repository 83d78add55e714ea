/*
 * One store entry, created by StorePanel for each membership. Buy opens PaymentPanel as non-modal
 * and gives it this entry's membership id.
 */
using UnityEngine;

public class StoreMembership : MonoBehaviour {
	public UILabel name;
	public UILabel price;
	public int storeMembershipId;

	public void Buy() {
        PaymentPanel paymentPanel = UIGamePanelManager.Instance.Show<PaymentPanel>(false);
        paymentPanel.storeMembershipId = storeMembershipId;
	}
}
