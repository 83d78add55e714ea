using UnityEngine;

// The "remember me" toggle of the login page: remembers the password for the next login.
public class RememberButton : MonoBehaviour
{
	private const string RememberPrefKey = "RememberPassword";
	private const string PasswordPrefKey = "playersPassword";

	public static RememberButton instance;

	public GameObject checkmark;

	public static bool usingRememberPassword
	{
		get { return PlayerPrefs.GetInt(RememberPrefKey, 0) == 1; }
	}

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		ShowState();
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void OnClick()
	{
		bool remember = !usingRememberPassword;
		PlayerPrefs.SetInt(RememberPrefKey, remember ? 1 : 0);
		if (!remember)
		{
			PlayerPrefs.DeleteKey(PasswordPrefKey);
			GameCore.SavedPassword = "";
		}
		ShowState();
	}

	// Keeps the hashed password, as the server takes it.
	public void SetPlayerPassword(string password)
	{
		PlayerPrefs.SetString(PasswordPrefKey, PasswordUtil.MD5Password(password));
	}

	private void ShowState()
	{
		if (checkmark != null)
		{
			checkmark.SetActive(usingRememberPassword);
		}
	}
}
