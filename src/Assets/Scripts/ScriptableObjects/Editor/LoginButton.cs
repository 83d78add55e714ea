/*
 * Prefills the login fields from saved credentials and sends them to MainMenu.OnLoginButtonPress
 * on a click or Enter, but only while the login page is current and the login button is enabled.
 */
using UnityEngine;

public class LoginButton : MonoBehaviour
{	
	public MainMenu mainMenu;
	public UIInput UsernameLabel;
	public UIInput PasswordLabel;
	public UIButton loginButton;
	public string username {
		get {
			return UsernameLabel.value;
		}
	}
	
	public string password {
		get {
			return PasswordLabel.value;
		}
	}
	
	private PageHandler pageHandler;
	
	void Start()
	{
		UsernameLabel.value = GameCore.SavedUsername;
		PasswordLabel.value = GameCore.SavedPassword;
		
		pageHandler = NGUITools.FindInParents<PageHandler>(transform);
	}
	
	private void OnClick()
	{
		LogIn ();
	}
	
	void Update()
	{
		// Enter is ignored while an OptionsPanel exists anywhere under the main menu.
		if (Input.GetKeyDown (KeyCode.Return) && mainMenu.GetComponentInChildren<OptionsPanel>() == null) 
		{
			LogIn ();
		}
	}
	
	public void LogIn()
	{
		if (pageHandler.CurrentPage != (int)PageType.Login) 
		{
			return;	
		}
		
		if (!loginButton.isEnabled)
		{
			return;	
		}
		
		mainMenu.OnLoginButtonPress(username, password);
	}
}
