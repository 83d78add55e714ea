/*
 * Submits the trimmed access key from the linked input to MainMenu.Authenticate on a click, or on
 * Enter while the PageHandler found above this object shows the access-key page.
 */
using UnityEngine;

public class AccessKeyRedeemButton : MonoBehaviour 
{	
	public MainMenu mainMenu;
	public UIInput betakeyLabel;
	private string betakey {
		get {
			return betakeyLabel.value;
		}
	}
	private PageHandler pageHandler;
    
	/// <summary>
	/// The PageHandler is looked up once here, so Update depends on it being found in a parent.
	/// </summary>
	void Start()
	{
		pageHandler = NGUITools.FindInParents<PageHandler>(transform);
	}
	
	void Update()
	{
		if (pageHandler.CurrentPage != (int)PageType.AccessKey) 
		{
			return;	
		}

		if (Input.GetKeyDown (KeyCode.Return)) 
		{
			Authenticate ();
		}
	}

	private void OnClick()
	{
		Authenticate ();
	}

	public void Authenticate()
	{
		mainMenu.Authenticate(betakey.Trim());
	}
}
