/*
 * Version of the side-quest panel for a newly issued quest. After the base fill, it sets the
 * description to the quest's initial text and plays the giver's quest-issued dialogue when a giver
 * key exists.
 */
using UnityEngine;

public class SideQuestDescriptionPanelController : SideQuestPanelController
{
	private const string dialogueSoundKey = "SND_Dialogue_{0}_QuestIssued";

	public override void Populate(QuestSystem.Quest quest)
	{
        base.Populate(quest);

		labelQuestDescription.text = quest.InitialText;
		
		if(!string.IsNullOrEmpty(quest.GiverKey))
		{
            AudioService.Instance.SFX.RequestAndPlaySound(
                string.Format(dialogueSoundKey, quest.GiverKey), this.transform, 1, 0.2f, 1.5f);
		}
	}
}
