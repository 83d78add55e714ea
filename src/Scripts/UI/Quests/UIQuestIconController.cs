/*
 * Drives one HUD quest icon. Generate assigns a quest, loads its category icon and calls
 * RefreshMode, which picks the click action (details, paywall, teaser or transition) from the
 * quest type, episode state and lock state. RefreshMode also swaps in the NPC or locked icon and
 * plays the "updated" effect when the action changes. The effect coroutines wait until the HUD and
 * its quest icons are showing, and abort if Hide cleared Quest in the meantime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bundles;
using QuestSystem;
using UnityEngine;

public class UIQuestIconController : MonoBehaviour
{
	public Quest Quest { get; private set; }

	public UITexture questIcon;
	public UITexture npcIcon;

	public AnimationClip updatedClip;
	public GameObject effectsContainer;
	public GameObject newEffects;
	public GameObject updatedEffects;

	public TweenPosition tweenInOut;

	[SerializeField]
	private Texture2D lockedQuestIcon;

	private UITweener[] newTweens;
	private UITweener[] updatedTweens;

	public Color glowColorPurple;
	public Color glowColorGold;

	public UISprite glowEffects;

	/// <summary>
	/// Tutorial mode also plays the updated effect and glows purple. Otherwise the glow is gold.
	/// </summary>
	public void SetGlowColor(bool tutorialMode)
	{
		if (tutorialMode)
		{
			ShowUpdatedEffect();
			glowEffects.color = glowColorPurple;
		}
		else
		{
			glowEffects.color = glowColorGold;
		}
	}

	public void Hide()
	{
		tweenInOut.PlayReverse();
		Quest = null;
		HideEffects();
	}

	/// <summary>
	/// The "new" effect plays when isNew is true, or when a quest was already shown and the
	/// incoming one is MAIN. In that case action is reset to None, so RefreshMode sees no change
	/// and does not stack the updated effect on top.
	/// </summary>
	public void Generate(Quest q, bool isNew)
	{
		tweenInOut.PlayForward();
		if (Quest != q)
		{
			HideEffects();
			
			BundleKey bk = Quest.CreateCategoryIconBundleKey(q.CategoryIcon);
			StartCoroutine(BundleManager.Instance.DownloadAndSetUITexture(questIcon, bk));
			if (isNew || (Quest != null && q.QuestType == QuestType.MAIN))
			{
				StartCoroutine(ShowNewEffectCoroutine());
				action = QuestIconAction.None;
			}

			Quest = q;

			RefreshMode(true, false);
		}
    }

	private IEnumerator ShowNewEffectCoroutine()
	{
		yield return StartCoroutine(WaitForQuestIcons());
		if (Quest == null) yield break;
		
		effectsContainer.SetActive(true);
		newEffects.SetActive(true);

		gameObject.GetComponent<Animation>().Play("QuestIconUpdated");

		// The tweens on the effect's label are looked up once and cached. They are then reset and
		// played forward, so each showing starts from the beginning.
		if (newTweens == null)
		{
			newTweens = newEffects.GetComponentInChildren<UILabel>().GetComponents<UITweener>();
		}

		ResetNewTweens();

		for (int i = 0; i < newTweens.Length; i++)
		{
			newTweens[i].PlayForward();
		}
	}

	/// <summary>
	/// Does nothing while the "new" effect is active, so the "updated" effect never replaces it.
	/// </summary>
	public void ShowUpdatedEffect()
	{
		if (!newEffects.activeSelf)
		{
			StartCoroutine(ShowUpdatedEffectCoroutine());
		}
	}

	private IEnumerator ShowUpdatedEffectCoroutine()
	{
		yield return StartCoroutine(WaitForQuestIcons());
		if (Quest == null) yield break;
		
		effectsContainer.SetActive(true);
		updatedEffects.SetActive(true);

		gameObject.GetComponent<Animation>().Play("QuestIconUpdated");

		if (updatedTweens == null)
		{
			updatedTweens = updatedEffects.GetComponentInChildren<UILabel>().GetComponents<UITweener>();
		}

		ResetUpdatedTweens();

		for (int i = 0; i < updatedTweens.Length; i++)
		{
			updatedTweens[i].PlayForward();
		}
	}

	/// <summary>
	/// Polls every frame until the HUD exists and both it and its quest icons are showing, then
	/// waits 0.1 seconds more.
	/// </summary>
	private IEnumerator WaitForQuestIcons()
	{
		// HUD may be coming in
		while (!UIGamePanelManager.Instance.TheHUD ||
		       (!UIGamePanelManager.Instance.TheHUD.IsShowing || !UIGamePanelManager.Instance.TheHUD.UIQuestIcons.isShowing))
		{
			yield return 0;
		}

		yield return new WaitForSeconds(0.1f);
	}

	private void ResetNewTweens()
	{
		if (newTweens != null)
		{
			for (int i = 0; i < newTweens.Length; i++)
			{
				newTweens[i].ResetToBeginning();
			}
		}
	}

	private void ResetUpdatedTweens()
	{
		if (updatedTweens != null)
		{
			for (int i = 0; i < updatedTweens.Length; i++)
			{
				updatedTweens[i].ResetToBeginning();
			}
		}
	}

	private void HideEffects()
	{
		ResetNewTweens();
		ResetUpdatedTweens();

		newEffects.SetActive(false);
		updatedEffects.SetActive(false);
		effectsContainer.SetActive(false);
	}

	public enum QuestIconAction
	{
		/// <summary>
		/// None is -1, so ShowDetails is 0.
		/// </summary>
		None = -1,
		ShowDetails,
		ShowPaywall,
		ShowTeaser,
		ShowTransition
	}

	private QuestIconAction action = QuestIconAction.None;
    private Dictionary<QuestIconAction, Action<Quest>> clickActions = new Dictionary<QuestIconAction, Action<Quest>>()
    {
        { QuestIconAction.ShowDetails,  (Quest q) => UIGamePanelManager.Instance.Show<UISideQuestPanel>(false).Initialise(q) },               
        { QuestIconAction.ShowPaywall,  (Quest q) => UIGamePanelManager.Instance.Show<UIEpisodePaywallPanel>(false) },
        { QuestIconAction.ShowTeaser,   (Quest q) => UIGamePanelManager.Instance.Show<UIEpisodeTeaserPanel>(false).Populate(QuestManager.Instance.NextEpisode) },
        { QuestIconAction.ShowTransition,  (Quest q) => UIGamePanelManager.Instance.Show<UIEpisodeTransitionPanel>().Populate(QuestManager.Instance.NextEpisode) },
    };

	/// <summary>
	/// Ignored until RefreshMode has chosen an action. It tells the HUD the quest was clicked,
	/// opens the mapped panel for Quest, then hides the effects.
	/// </summary>
	private void OnClick()
	{
		if (action != QuestIconAction.None)
		{
			UIGamePanelManager.Instance.TheHUD.UIQuestIcons.UpdateQuest(UIQuestHUDPopup.QuestState.QuestClicked);
            clickActions[action].Invoke(Quest);
			HideEffects();
		}
	}
	
	/// <summary>
	/// Needs Quest to be non-null. Main end-of-episode quests choose teaser if the next episode is
	/// inactive, paywall if it is active but not owned, and transition otherwise. Other main quests
	/// choose paywall when locked and details when not, and non-main quests always choose details.
	/// </summary>
	public void RefreshMode(bool forceIconUpdate, bool forceUpdatedEffect)
	{
		var oldAction = action;
		if (Quest.QuestType == QuestType.MAIN)
		{
			if (Quest.IsEndEpisodeQuest)
			{
				var episode = QuestManager.Instance.NextEpisode;
				if (!EpisodeManager.Instance.IsEpisodeActive(episode.Code))
				{
					action = QuestIconAction.ShowTeaser;
				}
				else if (!PermissionManager.Instance.HasEpisode(episode.Code))
				{
					action = QuestIconAction.ShowPaywall;
				}
				else
				{
					action = QuestIconAction.ShowTransition;
				}
			}
			else
			{
				if (Quest.CheckIsLocked())
				{
					action = QuestIconAction.ShowPaywall;
				}
				else
				{
					action = QuestIconAction.ShowDetails;
				}
			}
		}
		else
		{
			action = QuestIconAction.ShowDetails;
		}

		// On the first evaluation there is no earlier action, so nothing counts as a change. Only
		// the force flags can refresh the icon or play the effect.
		if (oldAction == QuestIconAction.None)
			oldAction = action;

		if (forceIconUpdate || action != oldAction)
		{
			switch (action)
			{
				case QuestIconAction.ShowDetails:
                case QuestIconAction.ShowTransition:
					// With no GiverKey, the icons stay as they were.
					if (Quest.GiverKey != null)
					{
						BundleKey npcIconKey = new BundleKey(BundleType.Npc, Quest.GiverKey, "ICN");
						StartCoroutine(BundleManager.Instance.DownloadAndSetUITexture(npcIcon, npcIconKey));
						questIcon.gameObject.SetActive(true);
					}
					break;
				case QuestIconAction.ShowPaywall:
				case QuestIconAction.ShowTeaser:
					npcIcon.mainTexture = lockedQuestIcon;
					questIcon.gameObject.SetActive(false);
					break;
				default:
					break;

			}
		}

		if (forceUpdatedEffect || action != oldAction)
		{
			ShowUpdatedEffect();
		}

	}
}
