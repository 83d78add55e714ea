/*
 * Runs the level-up panel. Populate writes the level number and rewards. Show refreshes the
 * rewards, starts two coroutines, animates the HUD RP bar, plays a sound and locks the room. Hide
 * unlocks the room, disables the hide collider, animates the bar back and plays the exit sound, so
 * Show and Hide pair the LockRoom and UnlockRoom calls.
 */
using System.Collections;
using UnityEngine;

public class UILevelUpPanel : UIGamePanel
{
    [SerializeField] private UITweener loopingTween;
    [SerializeField] private UILabel levelNumberLabel;
    [SerializeField] private UIQuestRewardsManager rewardManager;
    [SerializeField] private GameObject newRecipesParent;
    [SerializeField] private Collider hideCollider;
    [SerializeField] private float delayBetweenLoopingTween = 5;
    [SerializeField] private float delayUntilHideColliderActivates = 2;

    /// <summary>
    /// Keeps the hide collider off for delayUntilHideColliderActivates seconds (2 by default). A
    /// zero or negative delay enables it at once.
    /// </summary>
    private IEnumerator ActivateHideColliderCoroutine()
    {
        if (delayUntilHideColliderActivates > 0)
        {
            yield return new WaitForSeconds(delayUntilHideColliderActivates);
        }

        if (hideCollider)
        {
            hideCollider.enabled = true;
        }
    }

    /// <summary>
    /// Replays the tween every Duration + delay seconds. A 1 s tween with a 5 s delay starts at 5,
    /// 11 and 17 s, and the loop ends at the first wake-up after IsHiding turns true.
    /// </summary>
    private IEnumerator AnimateLoopCoroutine(UITweener loopingTween, float delayBetweenCycles)
    {
        yield return new WaitForSeconds(delayBetweenCycles);

        while (!IsHiding)
        {
            loopingTween.ResetToBeginning();
            loopingTween.PlayForward();
            yield return new WaitForSeconds(loopingTween.Duration + delayBetweenCycles);
        }
    }

    public override void Show()
    {

        base.Show();
        rewardManager.CenterRewards();
        rewardManager.RefreshItemRewards();

        if (hideCollider)
        {
            hideCollider.enabled = false;
            StartCoroutine(ActivateHideColliderCoroutine());
        }

        StartCoroutine(AnimateLoopCoroutine(loopingTween, delayBetweenLoopingTween));

        // base.Show is also passed to AnimateToLevelUp as a callback, in addition to the direct
        // call above.
        UIGamePanelManager.Instance.TheHUD.UIRPBar.AnimateToLevelUp(base.Show);

        AudioService.Instance.UI.PlayUIAudio("LevelUp");

        GameCore.Instance.LockRoom();
    }

    public override void Hide()
    {
        GameCore.Instance.UnlockRoom();
        if (hideCollider)
        {
            hideCollider.enabled = false;
        }

        UIGamePanelManager.Instance.TheHUD.UIRPBar.AnimateFromlevelUp();

        AudioService.Instance.UI.PlayUIAudio("LevelUpOut");

        base.Hide();
    }

    public override float CalculateTimeToHide()
    {
        return base.CalculateTimeToHide() + 3;
    }

    public void Populate(int levelId, Item.Package package)
    {
        if (levelNumberLabel != null)
            levelNumberLabel.text = levelId.ToString();

        // A null or empty package hides the new-recipes section and leaves the reward manager
        // unpopulated.
        if (package != null && !package.IsEmpty())
            rewardManager.Populate(package);
        else
            newRecipesParent.SetActive(false);
    }
}
