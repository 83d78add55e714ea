using UnityEngine;

// The player's stats card (opened by clicking the idle communicator): level, profession and every stat.
public class UIStatsPanel : UIGamePanel
{
	[SerializeField]
	private UILabel levelLabel;

	[SerializeField]
	private UILabel professionLabel;

	[SerializeField]
	private UILabel statsLabel;

	public void Initialise()
	{
		StatsManager stats = StatsManager.Instance;
		if (levelLabel != null)
		{
			levelLabel.text = "Level " + stats.CurrentLevel;
		}
		if (professionLabel != null)
		{
			professionLabel.text = stats.CurrentProfression.ToString();
		}
		if (statsLabel != null)
		{
			statsLabel.text = stats.GetAllStatsPretty();
		}
	}
}
