/*
 * Sends the activation code typed in the linked input, untrimmed, to MainMenu.Activate when the
 * button is clicked.
 */
using UnityEngine;

public class ActivateButton :MonoBehaviour 
{	
	[SerializeField]
	private MainMenu mainMenu;

	public UIInput ActivateLabel;
	
	private string activationCode {
		get {
			return ActivateLabel.value;
		}
	}
	
	void Update()
	{
	}
	
	private void OnClick()
	{
		Activate ();
	}
	
	public void Activate()
	{
		mainMenu.Activate(activationCode);
	}
}
