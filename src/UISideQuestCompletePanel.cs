/*
 * Shows the completion screen for a quest. Initialise restarts the entrance tween and stores the
 * quest, and every later step reads that stored quest. Populate then fills the title and
 * completion text, loads the giver's avatar, fills the rewards, plays the completion sounds and
 * shows the seal. Hiding the panel also refreshes the HUD's side quest icons.
 */
using Bundles;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UISideQuestCompletePanel : UIGamePanel
{
    public UITweener tweenOn;

    public UILabel QuestTitleLabel;
    public UILabel QuestDescLabel;

    public UISprite completeSeal;

    protected QuestSystem.Quest quest;

    public VisualAvatar avatar;

    public UIQuestRewardsManager rewardsManager;

    /// <summary>
    /// The giver key fills the {0} slot to form the dialogue sound key.
    /// </summary>
    private const string dialogueSoundKey = "SND_Dialogue_{0}_QuestComplete";
   
    private void PopulateWithSeal()
    {
        completeSeal.gameObject.SetActive(true);
    }

    private void PlayClearedSound()
    {
        AudioService.Instance.Music.DuckRoomMusic(2.0f);
        AudioService.Instance.UI.PlayUIAudio("StingerQuestCompletion", 0f);
        // The giver's completion line is requested only for a non-empty GiverKey; the stinger
        // always plays.
        if (!string.IsNullOrEmpty(this.quest.GiverKey))
        {
            AudioService.Instance.SFX.RequestAndPlaySound(string.Format(UISideQuestCompletePanel.dialogueSoundKey, this.quest.GiverKey), base.transform, 1f, 0.4f, 1.5f, false);
        }
    }
    public void Initialise(QuestSystem.Quest quest)
    {
        tweenOn.ResetToBeginning();
        tweenOn.enabled = true;

        this.quest = quest;
        this.Populate();
    }

    private void Populate()
    {
        PopulateWithData();
        PopulateWith3DNPC();
        PopulateWithRewards();
        PlayClearedSound();
        PopulateWithSeal();
    }

    #region utility

    private void PopulateWithData()
    {
        //display these guys at the npc/banner level
        QuestTitleLabel.text = this.quest.name;
        QuestDescLabel.text = this.quest.CompleteText;
    }

    private void PopulateWith3DNPC()
    {
        if (this.quest.GiverKey == null)
        {
            return;
        }

        // The avatar becomes Ready later, so a coroutine hides its name tag once it is.
        avatar.ChangeNpc("Bundle:" + this.quest.GiverKey);
        StartCoroutine(HideNameTagWhenReady());
    }

    public void PopulateWithRewards()
    {
        rewardsManager.Populate(this.quest.rewards);
    }
    public override void Hide()
    {
        base.Hide();
        UIGamePanelManager.Instance.TheHUD.UIQuestIcons.PopulateSideQuests();
    }


    private IEnumerator HideNameTagWhenReady()
    {
        // Polls once per frame until the avatar is Ready, then hides any NameTag found among its
        // children.
        while (!this.avatar.Ready)
        {
            yield return 0;
        }

        NameTag nameTag = this.avatar.GetComponentInChildren<NameTag>();
        if (nameTag)
        {
            nameTag.gameObject.SetActive(false);
        }
    }
    #endregion
}
