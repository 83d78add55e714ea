using UnityEngine;

// Leads the player into the next episode once the current one is done: its name and where to go.
public class UIEpisodeTransitionPanel : UIGamePanel
{
	public UILabel titleLabel;
	public EpisodeCodeAndObject[] wayfinding;

	public void Populate(Episode episode)
	{
		if (titleLabel)
		{
			titleLabel.text = episode.Name;
		}
		EpisodePanelUtil.ShowEpisodeObject(wayfinding, episode);
	}
}
