using System;
using UnityEngine;

// Asks for a code when the trial has ended; redeeming one (REDEEM_CODE) lets the player in, cancelling does not.
public class CodeRedeemPanel : UIGamePanel
{
	[SerializeField]
	private CodeRedeemer redeemer;

	[SerializeField]
	private UILabel messageLabel;

	private Action<bool> onComplete;

	public void Populate(Action<bool> onComplete)
	{
		this.onComplete = onComplete;
		if (messageLabel != null)
		{
			messageLabel.text = "";
		}
	}

	public void OnRedeemButtonPress()
	{
		redeemer.Redeem(GameCore.Instance.SmartFox, message =>
		{
			if (redeemer.Success)
			{
				Finish(true);
			}
			else if (messageLabel != null)
			{
				messageLabel.text = StringUtil.NguiEncase(Color.red, string.IsNullOrEmpty(message) ? "That code was not accepted." : message);
			}
		});
	}

	public void OnCancelButtonPress()
	{
		Finish(false);
	}

	private void Finish(bool redeemed)
	{
		Action<bool> callback = onComplete;
		onComplete = null;
		Hide();
		if (callback != null)
		{
			callback(redeemed);
		}
	}
}
