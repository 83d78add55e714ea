using UnityEngine;

// Blocks the next episode until the user subscribes: offers the store and closes itself once the permission arrives.
public class UIEpisodePaywallPanel : UIGamePanel
{
	public UILabel descriptionLabel;

	public override void Show()
	{
		base.Show();
		PermissionManager.Instance.OnPermissionUpdate += HandlePermissionUpdate;
		if (descriptionLabel)
		{
			descriptionLabel.text = "Subscribe to continue with " + QuestSystem.QuestManager.Instance.NextEpisode.Name + ".";
		}
	}

	public override void Hide()
	{
		PermissionManager.Instance.OnPermissionUpdate -= HandlePermissionUpdate;
		base.Hide();
	}

	public void GoToStore()
	{
		UIGamePanelManager.Instance.Show<StorePanel>(false);
	}

	private void HandlePermissionUpdate(string permissions)
	{
		if (PermissionManager.Instance.HasEpisode(QuestSystem.QuestManager.Instance.NextEpisode.Code))
		{
			Hide();
		}
	}
}
