/*
 * Options panel that toggles the chat and sound settings stored on GameCore, redeems gift codes
 * and confirms quitting. The chat and sound parent objects are active while their setting is off.
 * Start syncs these objects without saving, and the toggle handlers flip the setting and save it.
 * Escape hides the panel, but Hide does nothing while the game status is Connecting.
 */
using UnityEngine;

public class OptionsPanel : UIGamePanel {

	[SerializeField] private GameObject[] chatParents;
	[SerializeField] private GameObject[] soundParents;

	[SerializeField] private CodeRedeemer[] redeemers;

	[SerializeField]
	private GameObject confirmFade;

	private void Start()
	{
		SetSoundEnabled(GameCore.Instance.SoundEnabled, false);
		SetChatEnabled(GameCore.Instance.ChatEnabled, false);
	}

	private void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Hide();
		}
	}

	private void SetChatEnabled(bool enabled, bool save)
	{
		foreach (GameObject go in chatParents)
		{
			go.SetActive(!enabled);
		}
		if(save)
		{
			GameCore.Instance.ChatEnabled = enabled;
		}
	}

	public void SetSoundEnabled(bool enabled, bool save)
	{
		foreach (GameObject go in soundParents)
		{
			go.SetActive(!enabled);
		}
		if(save)
		{
			GameCore.Instance.SoundEnabled = enabled;
		}
	}

	public override void Hide()
	{
		if (GameCore.Instance.Status != GameStatus.Connecting)
		{
			base.Hide();	
		}
	}

	public void Format()
	{
		foreach (CodeRedeemer cr in redeemers)
		{
			cr.Format();
		}
	}
	
	public void redeemCode()
	{
		foreach (CodeRedeemer cr in redeemers)
		{
			// Only redeemers whose label is visible in the hierarchy submit a code. Each result
			// callback shows either a success notice or the returned failure message.
			if (cr.redeemLabel.gameObject.activeInHierarchy)
			{
				cr.Redeem(GameCore.Instance.SmartFox, (msg) =>
				{
					if(cr.Success)
					{
						UIGamePanelManager.Instance.Show<GenericNotificationPanel>(false).Populate("Yay!", "Your gift voucher has been successfully redeemed.", "Ok", null);
					}
					else
					{
						Debug.LogError("Failed to redeem gift voucher: " + msg);
						UIGamePanelManager.Instance.Show<GenericNotificationPanel>(false).Populate("Sorry", msg, "Ok", null);
					}
				});
			}
		}
	}

	public void OnToggleChat()
	{
		SetChatEnabled(!GameCore.Instance.ChatEnabled, true);
	}

	public void OnToggleSound()
	{
		SetSoundEnabled(!GameCore.Instance.SoundEnabled, true);
	}

	public void OnQuitButtonPress()
	{
		// The fade stays on until Cancel turns it off; Confirm quits instead.
		confirmFade.SetActive(true);
		GenericConfirmationPanel confirmation = UIGamePanelManager.Instance.Show<GenericConfirmationPanel>(false);
		string msg = "Are you sure you want to quit the game?";
		confirmation.Populate(AetherlightMessageExtensions.QuitButtonText, msg, "Confirm", () => 
		{
			GameCore.Instance.Quit(true);
		}, "Cancel", () =>
		{
			confirmFade.SetActive(false);
		});
	}
}
