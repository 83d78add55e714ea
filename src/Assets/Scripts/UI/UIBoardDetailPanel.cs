/*
 * Detail popup for a quest board widget. Initialise points the position tweens at the widget
 * parent's local position so the panel moves from and back to it. It then restarts the show tween,
 * stores the widget and claim callback, and fills in the title, description, rewards and a single
 * button. Claim swaps the hide tween for the accept animation, passes the widget to the callback
 * and hides; every hide also turns off the dimmed background.
 */
using QuestSystem;
using UnityEngine;
using System.Collections.Generic;

public class UIBoardDetailPanel : UIGamePanel {

	public GameObject dimmedBackground;

	private UIBoardWidget missionWidget;

	private System.Action<UIBoardWidget> OnClaim;

	public List<TweenPosition> adoptWidgetFromPos;
	public List<TweenPosition> adoptWidgetToPos;
	public UITweener tweenOn;
	public UITweener accept;
	public TweenPosition acceptPos;
	public Transform acceptTweenToPos;
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UIQuestRewardsManager rewardManager;
	public GameObject acceptButton;
	public GameObject lockedButton;
	public UILabel lockedLevelLabel;
	public GameObject maxQuestsButton;

	public void Initialise(UIBoardWidget widget, System.Action<UIBoardWidget> onClaim, bool alreadyHasMaxQuests)
	{
		foreach (TweenPosition tp in adoptWidgetFromPos)
		{
			tp.from = widget.transform.parent.localPosition;
		}

		foreach (TweenPosition tp in adoptWidgetToPos)
		{
			tp.to = widget.transform.parent.localPosition;
		}

		tweenOn.ResetToBeginning();
		tweenOn.enabled = true;
		missionWidget = widget;
		OnClaim = onClaim;
		
		Populate(missionWidget.Quest, alreadyHasMaxQuests);
	}
	
	public void Populate(Quest quest, bool alreadyHasMaxQuests)
	{
		PopulateWithQuestData(quest);
		PopulateWithRewards(quest);
		PopulateWithButtons(quest, alreadyHasMaxQuests);
	}

	public void PopulateWithQuestData(Quest quest)
	{
		titleLabel.text = quest.name;
		descriptionLabel.text = quest.InitialText;
	}

	public void PopulateWithRewards(Quest quest)
	{
		rewardManager.Populate(quest.rewards);
	}

	public void PopulateWithButtons (Quest quest, bool alreadyHasMaxQuests)
	{
		// One button is switched on: locked, with its level label (for example "LVL 5+") when
		// prerequisites fail; otherwise max quests; otherwise accept. None are switched off here.
		if(!QuestManager.Instance.MeetsPrerequisites(quest, true, true, true))
		{
			// locked
			lockedButton.SetActive(true);
			lockedLevelLabel.text = "LVL " + quest.level + "+";
			return;
		}

		if (alreadyHasMaxQuests)
		{
			// already has max quests
			maxQuestsButton.SetActive(true);
			return;
		}

		// Default - Accept
		acceptButton.SetActive(true);
	}

	public void Claim()
	{
		hideTween = accept;
		acceptPos.to = acceptTweenToPos.localPosition;
		OnClaim(missionWidget);
		Hide();
	}

	public override void Hide()
	{
		dimmedBackground.SetActive(false);
		base.Hide();
	}
}
