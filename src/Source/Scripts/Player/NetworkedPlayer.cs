using Sfs2X.Entities;
using UnityEngine;

// A player in the room that belongs to a server user: the local player or a remote one. Dresses its avatar from the
// user's "avatar" variable (the local player's own config when it has none) and owns the floating name label (level, profession, mute).
public class NetworkedPlayer : BasePlayer
{
	public User user;
	public ExrPlayerLabel playerLabel;

	protected override void Start()
	{
		base.Start();

		if (avatar != null && user != null)
		{
			// The server variable comes first. Only the local player falls back to its own config,
			// so a remote user without the variable keeps the default look.
			string config = user.ContainsVariable("avatar") ? user.GetVariable("avatar").GetStringValue() : null;
			if (string.IsNullOrEmpty(config) && user.IsItMe && GameCore.Instance.PlayerAvatarConfig != null)
				config = GameCore.Instance.PlayerAvatarConfig.ToString();
			if (!string.IsNullOrEmpty(config))
				avatar.ChangePc(config);
		}

		if (playerLabel == null && user != null)
		{
			// A label is made only when none was assigned. worldPositionStays false keeps the
			// prefab's local layout under the panel manager.
			var labelPrefab = Resources.Load("Prefabs/PlayerLabel") as GameObject;
			if (labelPrefab != null)
			{
				var labelObj = Instantiate(labelPrefab);
				if (UIGamePanelManager.Instance)
					labelObj.transform.SetParent(UIGamePanelManager.Instance.transform, false);
				playerLabel = labelObj.GetComponent<ExrPlayerLabel>();
			}
		}

		if (playerLabel != null && user != null)
		{
			playerLabel.Initialise(this, user);
			// Level and profession are applied only when the user has those variables.
			if (user.ContainsVariable("level"))
				ChangeLevel(user.GetVariable("level").GetIntValue());
			if (user.ContainsVariable("profession"))
				ChangeProfession((StatsManager.Profession)user.GetVariable("profession").GetIntValue());
		}
	}

	protected virtual void OnDestroy()
	{
		// The label may live under the UI panel rather than under the player, so it has to be
		// destroyed here.
		if (playerLabel != null)
			Destroy(playerLabel.gameObject);
	}

	public void ChangeLevel(int level)
	{
		if (playerLabel != null)
			playerLabel.ChangeLevel(level);
	}

	public void ChangeProfession(StatsManager.Profession prof)
	{
		if (playerLabel != null)
			playerLabel.ChangeProfession(prof);
	}

	public bool CheckMuteStatus()
	{
		return playerLabel != null && playerLabel.CheckMuteStatus();
	}

	public void CreatePlayerInfoPanel()
	{
		// Your own player opens no info panel.
		if (user == null || user.IsItMe || UIGamePanelManager.Instance == null)
			return;

		var panel = UIGamePanelManager.Instance.Show<UIPlayerInfoPanel>(false);
		if (panel != null)
			panel.ClickEvent(user, this as RemotePlayer);
	}
}
