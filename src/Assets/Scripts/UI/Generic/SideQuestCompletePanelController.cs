/*
 * Completion version of the side-quest panel. After the base fill, it replaces the description
 * with the quest's completion text, ducks room music for 2 seconds and plays a completion stinger.
 * When the quest has a giver, it also plays that giver's completion dialogue.
 */
using UnityEngine;

public class SideQuestCompletePanelController : SideQuestPanelController
{
    /// <summary>
    /// {0} is filled with quest.GiverKey.
    /// </summary>
    private const string dialogueSoundKey = "SND_Dialogue_{0}_QuestComplete";

    public override void Populate(QuestSystem.Quest quest)
    {
        base.Populate(quest);

        //get speaker npc key, play dialogue with key

		labelQuestDescription.text = quest.CompleteText;
		
		AudioService.Instance.Music.DuckRoomMusic(2f);
	    AudioService.Instance.UI.PlayUIAudio("StingerQuestCompletion", 0f);

        if(!string.IsNullOrEmpty(quest.GiverKey))
		{
            AudioService.Instance.SFX.RequestAndPlaySound(
                string.Format(dialogueSoundKey, quest.GiverKey), this.transform, 1, 0.4f, 1.5f);
		}
	}
}
