using UnityEngine;



/// <summary>
/// Has no behaviour of its own; everything comes from UIGamePanel.
/// </summary>
public class UIBattleLosePanel : UIGamePanel {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

}
