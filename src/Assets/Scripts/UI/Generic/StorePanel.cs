/*
 * On Start, requests the membership list from the SmartFox "GET_STORE_MEMBERSHIPS" extension. When
 * the matching reply arrives, it removes its listener, creates one StoreMembership prefab per
 * entry under the grid with name, price and id filled in, and repositions the grid.
 */
using UnityEngine;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

public class StorePanel : UIGamePanel {
	public GameObject storeMembershipPrefab;
	public UISprite overlay;
	public UIGrid grid;

    // Use this for initialization
    void Start() {
		Singleton<GameCore>.Instance.SmartFox.AddEventListener (SFSEvent.EXTENSION_RESPONSE, OnGetStoreMemberships);
		Singleton<GameCore>.Instance.SmartFox.Send(new ExtensionRequest("GET_STORE_MEMBERSHIPS", new SFSObject ()));
    }

    public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
    }

	private void OnGetStoreMemberships(BaseEvent evt) {
		string cmd = (string)evt.Params["cmd"];
		// Replies to other extension commands are ignored, and the listener stays until this
		// command's reply arrives.
		if (cmd == "GET_STORE_MEMBERSHIPS") {
			Singleton<GameCore>.Instance.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetStoreMemberships);

			ISFSObject retData = (SFSObject)evt.Params["params"];
			ISFSArray storeMemberships = retData.GetSFSArray ("storeMemberships");
			foreach(SFSObject membership in storeMemberships) {
				StoreMembership storeMembership = NGUITools.AddChild(grid.gameObject, storeMembershipPrefab).GetComponent<StoreMembership>();
				storeMembership.name.text = membership.GetUtfString ("name");
				// cost is in hundredths, so 1999 is shown as "$19.99".
				storeMembership.price.text = "$" + ((float)membership.GetInt ("cost") / 100f).ToString("0.00");
				storeMembership.storeMembershipId = membership.GetInt ("store_membership_id");
			}
			grid.Reposition();
		}
	}
}
