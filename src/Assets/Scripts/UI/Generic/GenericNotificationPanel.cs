/*
 * Single-button version of the confirmation panel. Populate fills the title and body, resizes the
 * button through GenericConfirmationPanel.ChangeButtonText and stores a close callback. A button
 * press runs the callback and hides the panel only when hideOnClose is set. The message overload
 * relies on the default hideOnClose of true.
 */
using UnityEngine;

public class GenericNotificationPanel : UIGamePanel
{
	[SerializeField]
	private UILabel titleLabel;

	[SerializeField]
	private UILabel descriptionLabel;

	[SerializeField]
	private UILabel buttonLabel;

	[SerializeField]
	private UISprite buttonSprite;

	System.Action onClose;
	bool hideOnClose = false;

	public void Populate(AetherlightMessage m, System.Action onClose = null)
	{
		Populate (m.ToTitleText (), m.ToFormattedMessage (), m.ToConfirmationButtonText (), onClose);
	}

	public void Populate(string titleText, string descriptionText, string buttonText = null,
		System.Action onClose = null, bool hideOnClose = true)
	{
		if(titleLabel != null)
		{
			titleLabel.text = titleText.ToUpper();
		}
		
		if (descriptionLabel != null) {
			descriptionLabel.text = descriptionText;
		}

		// Unlike the confirmation panel, this call runs even when buttonText is null, so the
		// label's text is set to null.
		GenericConfirmationPanel.ChangeButtonText(buttonLabel, buttonSprite, buttonText);

		this.onClose = onClose;
		this.hideOnClose = hideOnClose;
	}

	public void OnButtonPress()
	{
		if (onClose != null) 
		{
			onClose ();
		}

		if(hideOnClose)
		{
			Hide ();
		}
	}
}
