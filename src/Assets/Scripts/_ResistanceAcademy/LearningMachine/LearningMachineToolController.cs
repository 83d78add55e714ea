/*
 * Drives one tool slot on the learning machine. Start gives its dial tween a random duration,
 * range, delay and direction. Populate stores the activity's ToolType and sets the matching icon,
 * plus the chapter list for a Bible reader. OpenTool and ReturnTool then show that tool's panel
 * through UIGamePanelManager. Populate must run before either open call, since both read the
 * stored type and chapters.
 */
using System;
using UnityEngine;

namespace ResistanceAcademy
{
    public class LearningMachineToolController : MonoBehaviour
    {
        public UISprite icon;
        public TweenRotation spinnyDialTween;

        private ToolType toolType;
        private int[] bibleChapters;

        private void Start()
        {
            // randomly move, reverse
            if (spinnyDialTween != null)
            {
                // The float Range adds 0 to 1 second of duration. The integer Range calls add -50
                // to 49 degrees to each end, because their max is exclusive. The delay is 0 to
                // 0.5s. The dial is then snapped to its new start angle and played in a random
                // direction.
                spinnyDialTween.duration += UnityEngine.Random.Range(0f, 1);
                spinnyDialTween.from.z += UnityEngine.Random.Range(-50, 50);
                spinnyDialTween.to.z += UnityEngine.Random.Range(-50, 50);
                spinnyDialTween.delay = UnityEngine.Random.Range(0f, .5f);

                spinnyDialTween.transform.rotation = Quaternion.Euler(0, 0, spinnyDialTween.from.z);

                if (UnityEngine.Random.value > 0.5f)
                    spinnyDialTween.PlayForward();
                else
                    spinnyDialTween.PlayReverse();
            }

        }

        public void Populate(ActivityDefinition activity)
        {
            toolType = activity.ToolType;

            SetIcon();
            SetToolInfo(activity);
        }

        /// <summary>
        /// Only the three listed tool types get a sprite; any other type keeps the icon's current
        /// sprite.
        /// </summary>
        private void SetIcon()
        {
            if (icon != null)
            {
                switch (toolType)
                {
                    case ToolType.BibleReader:
                        icon.spriteName = "UI_LM_SideIconBible";
                        break;
                    case ToolType.PostmansJournal:
                        icon.spriteName = "UI_LM_SideIconPostmanJournal";
                        break;
                    case ToolType.CallToAction:
                        icon.spriteName = "UI_LM_IconMission";
                        break;
                    default:
                        break;
                }
            }
        }

        private void SetToolInfo(ActivityDefinition activity)
        {
            switch (toolType)
            {
                case ToolType.BibleReader:
                    // Only a ComparisonEngineDefinition carries BibleChapters, a comma-separated
                    // list such as "3,4,5" that is parsed into {3, 4, 5}. Int32.Parse throws on an
                    // entry that is not a whole number, such as the empty entry in "3,,4". Without
                    // a list, bibleChapters stays null and the window opens without chapters set.
                    ComparisonEngineDefinition comparisonEngineDefinition = activity as ComparisonEngineDefinition;
                    if (comparisonEngineDefinition != null && !String.IsNullOrEmpty(comparisonEngineDefinition.BibleChapters))
                    {
                        string[] chapters = comparisonEngineDefinition.BibleChapters.Split(',');

                        bibleChapters = new int[chapters.Length];
                        for (int i = 0; i < chapters.Length; i++)
                            bibleChapters[i] = Int32.Parse(chapters[i]);
                    }
                    break;
                case ToolType.PostmansJournal:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the panel for the stored tool type; unknown types do nothing.
        /// </summary>
        public void OpenTool()
        {
            switch (toolType)
            {
                case ToolType.BibleReader:
                    BibleWindowController bibleWindow = UIGamePanelManager.Instance.Show<BibleWindowController>();
                    if (bibleChapters != null)
                        bibleWindow.SetChapters(bibleChapters);
                    break;
                case ToolType.PostmansJournal:
                    UIGamePanelManager.Instance.Show<PostmansJournalController>();
                    break;
                case ToolType.CallToAction:
                    UIGamePanelManager.Instance.Show<CallToActionPanel>();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Works like OpenTool for the Bible reader but also returns the window's GameObject. For
        /// any other type it shows nothing and returns null.
        /// </summary>
        public GameObject ReturnTool()
        {
            switch (toolType)
            {
                case ToolType.BibleReader:
                    BibleWindowController bibleWindow = UIGamePanelManager.Instance.Show<BibleWindowController>();
                    if (bibleChapters != null)
                        bibleWindow.SetChapters(bibleChapters);
                    return bibleWindow.gameObject;
                default:
                    return null;
            }
        }
    }
}
