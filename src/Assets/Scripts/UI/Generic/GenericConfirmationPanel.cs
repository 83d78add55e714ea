/*
 * Fills a two-button dialog from a message object or from plain strings, stores a confirm and a
 * decline callback, and when either button is pressed runs the matching callback and then hides
 * the panel. The message overload converts the message into title, body and confirm text and
 * passes them to the string overload. Button text goes through ChangeButtonText, which puts each
 * word on its own line and widens the button sprite to fit. GenericNotificationPanel reuses that
 * static helper.
 */
using UnityEngine;
using System.Linq;

public class GenericConfirmationPanel : UIGamePanel
{
	[SerializeField]
	private UILabel titleLabel;

	[SerializeField]
	private UILabel descriptionLabel;

	[SerializeField]
	private UILabel confirmButtonLabel;

	[SerializeField]
	private UISprite confirmButtonSprite;

	[SerializeField]
	private UILabel declineButtonLabel;

	[SerializeField]
	private UISprite declineButtonSprite;

	/// <summary>
	/// Set by every Populate call, so leaving a callback out clears one stored earlier. When a
	/// callback is null, pressing that button only hides the panel.
	/// </summary>
	System.Action onConfirm;
	System.Action onDecline;

	public void Populate(AetherlightMessage m, System.Action onConfirm = null, string declineButtonText = null, System.Action onDecline = null)
	{
		Populate (m.ToTitleText (), m.ToFormattedMessage (), m.ToConfirmationButtonText (), onConfirm, declineButtonText, onDecline);
	}

	public void Populate(string titleText, string descriptionText, string confirmButtonText = null,
		System.Action onConfirm = null, string declineButtonText = null, System.Action onDecline = null)
	{
		if(titleLabel != null)
		{
			// ToUpper is called on titleText directly, so a null title throws when the label is
			// assigned.
			titleLabel.text = titleText.ToUpper();
		}

		if (descriptionLabel != null) {
			descriptionLabel.text = descriptionText;
		}

		// A null button text leaves that button's label and sprite width as the prefab set them.
		if (confirmButtonText != null) {
			ChangeButtonText (confirmButtonLabel, confirmButtonSprite, confirmButtonText);
		}

		if (declineButtonText != null) {
			ChangeButtonText (declineButtonLabel, declineButtonSprite, declineButtonText);
		}

		this.onConfirm = onConfirm;
		this.onDecline = onDecline;
	}

	/// <summary>
	/// Each space becomes a line break, so "Yes please" has one space, gives maxLineCount 2 and
	/// becomes "Yes\nplease". Null or empty text keeps a single line.
	/// </summary>
	public static void ChangeButtonText(UILabel buttonLabel, UISprite buttonSprite, string text)
	{
		int labelWidth = 0;

		int maxLineCount = 1;
		if (string.IsNullOrEmpty(text) == false)
		{
			maxLineCount = text.Count ((c) => c == ' ') + 1;
			
			text = text.Replace(' ', '\n');
		}

		if (buttonLabel != null)
		{
			// Single-word text leaves the label's multiLine and maxLineCount at their previous
			// values.
			if(maxLineCount > 1)
			{
				buttonLabel.multiLine = true;
				buttonLabel.maxLineCount = maxLineCount;
			}

			buttonLabel.text = text;
			labelWidth = (int)(buttonLabel.width * buttonLabel.transform.localScale.z);
		}
		
		if(buttonSprite != null)
		{
			// For example, minWidth 40 and a label 100 wide at scale 1 give 40 + 20 + 100 = 160.
			// With no label, labelWidth stays 0.
			buttonSprite.width = buttonSprite.minWidth + 20 + labelWidth;
		}
	}

	void RefreshButtonWidths()
	{
		if(confirmButtonSprite == null || declineButtonSprite == null)
		{
			return;
		}

		// Both buttons take the wider width, so the pair lines up. It returns earlier if either
		// sprite is unassigned.
		int maxWidth = Mathf.Max (confirmButtonSprite.width, declineButtonSprite.width);
		confirmButtonSprite.width = maxWidth;
		declineButtonSprite.width = maxWidth;
	}

	public void OnConfirmButtonPress()
	{
		// The callback runs before Hide, while the panel is still active.
		if (onConfirm != null) 
		{
			onConfirm ();
		}

		Hide ();
	}

	public void OnDeclineButtonPress()
	{
		if (onDecline != null) 
		{
			onDecline ();
		}

		Hide ();
	}
}
