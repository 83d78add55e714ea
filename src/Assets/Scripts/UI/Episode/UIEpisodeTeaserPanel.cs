using UnityEngine;

// Announces an episode that is not released on this platform yet: its name and its teaser picture.
public class UIEpisodeTeaserPanel : UIGamePanel
{
	public UILabel titleLabel;
	public EpisodeCodeAndObject[] teasers;

	public void Populate(Episode episode)
	{
		if (titleLabel)
		{
			titleLabel.text = episode.Name;
		}
		EpisodePanelUtil.ShowEpisodeObject(teasers, episode);
	}
}

public static class EpisodePanelUtil
{
	// Activates the object of the given episode (populating it if it is an EpisodeObject) and deactivates the others.
	public static void ShowEpisodeObject(EpisodeCodeAndObject[] objects, Episode episode)
	{
		if (objects == null)
			return;
		foreach (EpisodeCodeAndObject entry in objects)
		{
			if (entry == null || !entry.Obj)
				continue;
			bool isEpisode = entry.Code == episode.Code;
			entry.Obj.SetActive(isEpisode);
			EpisodeObject episodeObject = entry.Obj.GetComponent<EpisodeObject>();
			if (isEpisode && episodeObject)
			{
				episodeObject.Populate(episode);
			}
		}
	}
}
