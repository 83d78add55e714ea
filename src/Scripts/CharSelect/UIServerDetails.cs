/*
 * Lets a server row report clicks: ClickEvent passes serverName to the enclosing ServerPopupList,
 * and SetState swaps the toggle sprite for on or off.
 */
using UnityEngine;

public class UIServerDetails : MonoBehaviour {

	ServerPopupList serverPopupList;
	public string serverName;
	public UISprite selectedToggle;

	// Use this for initialization
	void Start () {
		serverPopupList = GetComponentInParent<ServerPopupList> ();
	}

	public void ClickEvent(){
		serverPopupList.SelectServer (serverName);
	}

	public void SetState(bool isOn){
		if (isOn) {
			selectedToggle.spriteName = "UI_HUD_ItemCogBodyAether";
		} else {
			selectedToggle.spriteName = "UI_HUD_ItemCogBody";
		}
	}
}
