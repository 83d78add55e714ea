/*
 * Keeps the server's list of inactive episodes and raises events when an episode leaves that list.
 * Init clears the list and subscribes to GameCore's global episode data updates. Each update
 * replaces the list, compares it with the previous copy and raises OnEpisodeActivate for each
 * episode that has become active. If that episode is the quest manager's next episode, it also
 * raises OnNextEpisodeActivate and hides the teaser panel. The first update marks the manager
 * Ready, and IsEpisodeActive answers false until then.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EpisodeManager : Singleton<EpisodeManager>
{
	private List<EpisodeCode> inactiveEpisodes = new List<EpisodeCode>();
	
	public delegate void EpisodeActivateCallback(EpisodeCode episode);
	
	/// <summary>
	/// Both callbacks start as empty delegates, so invoking them with no subscribers does not
	/// throw.
	/// </summary>
	public EpisodeActivateCallback OnNextEpisodeActivate = delegate(EpisodeCode episode) {};
	public EpisodeActivateCallback OnEpisodeActivate = delegate(EpisodeCode episode) {};
	
	public bool Ready
	{
		get;
		private set;
	}
	
	private void Awake()
	{
		// Keeps the manager alive across scene loads.
		DontDestroyOnLoad(this.gameObject);
	}
	
	public void Init()
	{
		inactiveEpisodes.Clear();
		GameCore.Instance.OnGlobalEpisodeDataUpdate += HandleGlobalEpisodeDataUpdate;
	}
	
	void OnDestroy()
	{
		if(Singleton<GameCore>.IsCreated)
		{
			GameCore.Instance.OnGlobalEpisodeDataUpdate -= HandleGlobalEpisodeDataUpdate;
		}
	}
	
	private void HandleGlobalEpisodeDataUpdate(List<EpisodeCode> nowInactiveEpisodes)
	{
		// Takes a copy first because the live list is overwritten before the comparison.
		List<EpisodeCode> prevInactiveEpisodes = new List<EpisodeCode>(this.inactiveEpisodes);
		
		this.inactiveEpisodes.Clear();
		this.inactiveEpisodes.AddRange(nowInactiveEpisodes);
		
		// Only transitions from inactive to active raise events; an episode that becomes inactive
		// raises nothing. On the first update the previous list is empty after Init, so no events
		// fire. For example, a previous list of [EP03, EP04] and a new list of [EP04] activates
		// EP03.
		foreach(EpisodeCode prevInactiveEpisode in prevInactiveEpisodes)
		{
			if(!inactiveEpisodes.Contains(prevInactiveEpisode) && prevInactiveEpisode != EpisodeCode.None)
			{
				Debug.Log("[EpisodeManager] Episode with code=" + prevInactiveEpisode + " just activated");
				if (QuestSystem.QuestManager.Instance.NextEpisode.Code != EpisodeCode.None && QuestSystem.QuestManager.Instance.NextEpisode.Code == prevInactiveEpisode)
				{
					// Unlock next episode!
					this.OnNextEpisodeActivate(prevInactiveEpisode);
					
					// Hide the teaser panel when unlocked so that users aren't left with an unreadable half-illustration-half-text icon
					if(UIGamePanelManager.Instance)
					{
						UIGamePanelManager.Instance.Hide<UIEpisodeTeaserPanel>();
					}
				}
				
				OnEpisodeActivate(prevInactiveEpisode);
			}
		}
		
		if(!this.Ready)
		{
			Debug.Log("[EpisodeManager] Initialised");
			this.Ready = true;
		}
	}
	
	public bool IsEpisodeActive(EpisodeCode code)
	{
		if(!this.Ready)
		{
			Debug.LogWarning("[EpisodeManager] Checking for episode with code=" + code + " is active before it initialised, defaulting");
			return false;
		}
		
		// Any code missing from the server list counts as active, including codes the server never
		// mentioned.
		return !inactiveEpisodes.Contains(code);
	}
}
