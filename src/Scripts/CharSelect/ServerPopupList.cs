using UnityEngine;

// The server chooser: a list of UIServerDetails rows. Selecting one marks it and keeps the choice for the
// game's next connection (GameCore connects to the server saved under this key).
public class ServerPopupList : MonoBehaviour
{
	private const string SelectedServerPrefKey = "GameCore.SelectedServer";

	public string SelectedServer { get; private set; }

	void Start()
	{
		SelectedServer = PlayerPrefs.GetString(SelectedServerPrefKey, "");
		RefreshStates();
	}

	public void SelectServer(string serverName)
	{
		SelectedServer = serverName;
		PlayerPrefs.SetString(SelectedServerPrefKey, serverName);
		PlayerPrefs.Save();
		RefreshStates();
	}

	private void RefreshStates()
	{
		foreach (UIServerDetails details in GetComponentsInChildren<UIServerDetails>(true))
		{
			details.SetState(details.serverName == SelectedServer);
		}
	}
}
