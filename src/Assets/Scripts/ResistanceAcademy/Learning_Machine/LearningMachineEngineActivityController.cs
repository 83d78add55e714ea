/*
 * Displays one activity as a card in the learning machine. Populate stores the activity and its
 * completion flag and sets title, description and icon from the activity type. It then shows
 * either the completed look or the reward icons, cycling their alpha tweens. TweenIn slides the
 * card up into its slot and reveals the chosen pipes when the slide ends. OpenActivity routes back
 * through LearningMachineController.Instance, and SetComplete switches the card to its completed
 * look and stops the reward cycle.
 */
using System.Collections;
using UnityEngine;

namespace ResistanceAcademy
{
    public class LearningMachineEngineActivityController : MonoBehaviour
    {
        public UILabel titleLabel;
        public UILabel descriptionLabel;
        public UISprite activityIcon;
        public GameObject rewards;
        public GameObject completedIcon;

        public GameObject rpReward;
        public GameObject aetherReward;
        public UITexture[] itemRewardIcons;
        public GameObject leftPipes;
        public GameObject rightPipes;
        /// <summary>
        /// Chosen by TweenIn and activated when the position tween finishes; null means no pipes.
        /// </summary>
        private GameObject pipesToShow;

        public ActivityData Activity { get; private set; }

        private TweenAlpha[] rewardsTweeners;
        private bool isCompleted;
        /// <summary>
        /// Index into rewardsTweeners of the reward now shown; wraps around.
        /// </summary>
        private int currentTween;

        #region Monobehaviour
        /// <summary>
        /// Before Populate, Activity is null and isCompleted false, so this does nothing; after it,
        /// re-enabling reapplies the state.
        /// </summary>
        private void OnEnable()
        {
            SetState();
        }
        #endregion
        public void Populate(ActivityData activity, bool isComplete)
        {
            Activity = activity;
            isCompleted = isComplete;
            ActivityDefinition def = activity.ActivityDefinition;
            SetActivityTitle(def.ActivityType);
            SetActivityDescription(def);
            SetActivitySprite(def.ActivityType);
            SetState();
        }

        /// <summary>
        /// With a TweenPosition present, the card starts 800 units below the target and rises after
        /// the delay; a target of (150,-150) starts at (150,-950). The in sound waits the same
        /// delay. Without a TweenPosition the card snaps into place and the pipes are never shown.
        /// </summary>
        public void TweenIn(Vector3 targetPos, GameObject pipes, float delay)
        {
            TweenPosition tweener = GetComponent<TweenPosition>();

            if (tweener != null)
            {
                transform.localPosition = new Vector3(targetPos.x, targetPos.y - 800, targetPos.z);
                tweener.to = targetPos;
                tweener.from = transform.localPosition;
                tweener.delay = delay;
                pipesToShow = pipes;
                EventDelegate.Add(tweener.onFinished, ActivatePipes);
                tweener.PlayForward();

                StartCoroutine(PlayTweenInSound(delay));
            }
            else
            {
                transform.localPosition = targetPos;
            }
        }

        public void ActivatePipes()
        {
            if (pipesToShow != null)
            {
                pipesToShow.SetActive(true);
            }
        }

        private void SetState()
        {
            if (isCompleted)
            {
                SetComplete();
            }
            else if (Activity != null)
            {
                SetRewards(Activity.ActivityDefinition);
            }
        }

        /// <summary>
        /// Fills reward icons in item order, downloading each icon by a bundle key built from the
        /// item key and, for gendered items, the player's gender. Items beyond the number of icon
        /// slots are dropped. RP and aether badges show only for positive amounts.
        /// </summary>
        private void SetRewards(ActivityDefinition definition)
        {
            int iter = 0;

            foreach (Item.PackageItem packageItem in definition.Rewards.Items)
            {
                if (iter >= itemRewardIcons.Length)
                {
                    break;
                }

                Bundles.BundleKey bundleKey = Item.ItemDefn.CreateIconBundleKey(
                    packageItem.ItemKey,
                    packageItem.ToUserItem().defn.IsGendered,
                    Singleton<GameCore>.Instance.PlayerAvatarConfig.gender);

                StartCoroutine(Bundles.BundleManager.Instance.DownloadAndSetUITexture(itemRewardIcons[iter],
                    bundleKey,
                    true));

                iter++;
            }

            // Disable the rest which are not set.
            for (int i = iter; i < itemRewardIcons.Length; i++)
            {
                itemRewardIcons[i].transform.parent.gameObject.SetActive(false);
            }

            if (definition.Rewards.RP > 0)
            {
                rpReward.SetActive(true);
                UILabel rpLabel = rpReward.GetComponentInChildren<UILabel>();

                if (rpLabel != null)
                {
                    rpLabel.text = definition.Rewards.RP.ToString();
                }
            }
            else
            {
                rpReward.SetActive(false);
            }

            if (definition.Rewards.Aether > 0)
            {
                aetherReward.SetActive(true);
                UILabel aetherLabel = aetherReward.GetComponentInChildren<UILabel>();

                if (aetherLabel != null)
                {
                    aetherLabel.text = definition.Rewards.Aether.ToString();
                }
            }
            else
            {
                aetherReward.SetActive(false);
            }

            // GetComponentsInChildren skips inactive objects by default, so hidden badges and
            // slots drop out of the cycle.
            rewardsTweeners = GetComponentsInChildren<TweenAlpha>();

            if (rewardsTweeners.Length > 0)
            {
                StartCoroutine(CycleThroughRewards());
            }
        }

        /// <summary>
        /// Fades each reward in, holds 2.5 seconds, fades it out and waits 0.45 seconds before
        /// moving on. Mathf.Repeat wraps the index, so three rewards go 0, 1, 2, 0. isCompleted is
        /// checked only between rounds, so a completing card finishes its current fade.
        /// </summary>
        private IEnumerator CycleThroughRewards()
        {
            while (!isCompleted)
            {
                TweenAlpha tween = rewardsTweeners[currentTween];
                tween.PlayForward();
                yield return new WaitForSeconds(2.5f);
                tween.PlayReverse();
                yield return new WaitForSeconds(0.45f);
                currentTween = (int)Mathf.Repeat(currentTween + 1, rewardsTweeners.Length);
            }

        }

        /// <summary>
        /// Setting isCompleted also ends CycleThroughRewards at its next check; white becomes the
        /// button's resting colour.
        /// </summary>
        public void SetComplete()
        {
            isCompleted = true;

            if (completedIcon != null)
            {
                completedIcon.SetActive(true);
            }

            if (rewards != null)
            {
                rewards.SetActive(false);
            }

            UIButton button = GetComponentInChildren<UIButton>();

            if (button != null)
            {
                button.defaultColor = Color.white;
            }
        }

        #region Open Activity
        /// <summary>
        /// Depends on the controller's static Instance, set when a chapter loads.
        /// </summary>
        public void OpenActivity()
        {
            LearningMachineController.Instance.OpenActivity(Activity);
            AudioService.Instance.UI.PlayUIAudio("MenuPanelOpen");
        }
        #endregion

        private IEnumerator PlayTweenInSound(float delay = 0f)
        {
            yield return new WaitForSeconds(delay);
            AudioService.Instance.UI.PlayUIAudio("EngineTweenIn");
        }

        /// <summary>
        /// Types with no case here leave the label as it was; the description and icon setters
        /// below behave the same way.
        /// </summary>
        private void SetActivityTitle(ActivityType activityType)
        {
            if (titleLabel != null)
            {
                switch (activityType)
                {
                    case ActivityType.ComparisonEngine:
                        titleLabel.text = "Comparison Engine";
                        break;

                    case ActivityType.Workbook:
                        titleLabel.text = "Workbook";
                        break;

                    case ActivityType.ActionLearning:
                        titleLabel.text = "Action Learning Center";
                        break;

                    case ActivityType.ThemeMachine:
                        titleLabel.text = "Mean Machine";
                        break;

                    case ActivityType.FictionEngine:
                        titleLabel.text = "Fact or Fiction Engine";
                        break;
                }
            }
        }

        private void SetActivityDescription(ActivityDefinition def)
        {
            if (descriptionLabel != null)
            {
                // If we have a custom description, just use it.
                if (!string.IsNullOrEmpty(def.Description))
                {
                    descriptionLabel.text = def.Description;
                }
                else
                {
                    switch (def.ActivityType)
                    {
                        case ActivityType.ComparisonEngine:
                            descriptionLabel.text = "Compare the story of Aethasia to the story of the Bible.";
                            break;

                        case ActivityType.Workbook:
                            descriptionLabel.text = "Do a worksheet.";
                            break;

                        case ActivityType.ActionLearning:
                            descriptionLabel.text = "Action Learnings";
                            break;

                        case ActivityType.ThemeMachine:
                            descriptionLabel.text = "Discover the different themes in the story of the Bible.";
                            break;

                        case ActivityType.FictionEngine:
                            descriptionLabel.text = "Time to play fact or fiction!";
                            break;
                    }
                }
            }
        }

        private void SetActivitySprite(ActivityType activityType)
        {
            if (activityIcon != null)
            {
                switch (activityType)
                {
                    case ActivityType.ComparisonEngine:
                        activityIcon.spriteName = "UI_LM_IconComparison";
                        break;

                    case ActivityType.Workbook:
                        activityIcon.spriteName = "UI_LM_IconFact";
                        break;

                    case ActivityType.ActionLearning:
                        activityIcon.spriteName = "UI_LM_IconMission";
                        break;

                    case ActivityType.ThemeMachine:
                        activityIcon.spriteName = "UI_LM_IconMean";
                        break;

                    case ActivityType.FictionEngine:
                        activityIcon.spriteName = "UI_LM_IconFactFiction";
                        break;
                }
            }
        }

    }
}
