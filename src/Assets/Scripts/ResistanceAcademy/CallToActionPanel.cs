/*
 * Shows one page at a time from a list of prefab templates, creating the current one under
 * parentObject. Start waits 0.56 s before building the first page. The increase and decrease
 * handlers move currentIndex and run PlayPageChangeTween, which removes the old page and plays the
 * tween group in reverse. It rebuilds the page 0.54 s later and plays the group forward. The
 * header text is the same for every page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace ResistanceAcademy
{
    public class CallToActionPanel : LearningToolPanel
    {
        [SerializeField]
        private GameObject parentObject;

        [SerializeField]
        private UILabel ChapterLabel;

        [SerializeField]
        private UIScrollView journalScrollview;

        [SerializeField]
        private UIPlayTween pageTweener;

        [SerializeField]
        private UIAudioTrigger uiAudioTrigger;

        [SerializeField]
        private List<GameObject> CallToActionTemplates;

        [SerializeField]
        private UIPanel ScrollviewPanel;

        /// <summary>
        /// Index into CallToActionTemplates of the page being shown.
        /// </summary>
        private int currentIndex;

        private BibleBookInfo bibleData;

        private bool setUpTweens = false;

        private GameObject CurrentPanel;

        protected override ToolType Tool
        {
            get
            {
                return ToolType.CallToAction;
            }
        }

        public void OnCloseButtonPress()
        {
            this.Hide();
        }

        void Awake()
        {
            currentIndex = 0;

            if (journalScrollview != null)
            {
                journalScrollview.ResetPosition();
            }
        }

        private void Start()
        {
            panel.depth = 900;

            // Invoke finds the method by name, so renaming UpdateCallToAction would stop this
            // delayed call.
            Invoke("UpdateCallToAction", 0.56f);

        }

        private void UpdateCallToAction()
        {
            Debug.Log("current index " + currentIndex);

            // The previous page is destroyed first, so only one template instance sits under
            // parentObject.
            NGUITools.Destroy(CurrentPanel);


            if (journalScrollview != null)
            {
                journalScrollview.ResetPosition();
            }
            CurrentPanel = NGUITools.AddChild(this.parentObject, CallToActionTemplates[currentIndex]);

            if (journalScrollview != null)
            {
                journalScrollview.ResetPosition();
            }

            if (ChapterLabel != null)
            {
                ChapterLabel.text = GetChapterHeaderForCurrentPageset();
            }
        }


        IEnumerator PlayPageChangeTween()
        {
            if (pageTweener != null)
            {
                // The old page is removed before the reverse tween starts, so it is already gone
                // during the 0.54 s transition.
                RemoveCurrentJournalPage();

                if (!setUpTweens)
                {
                    var valTweeners = GetComponentsInChildren<UIValueTweener>();
                    for (int i = 0; i < valTweeners.Length; ++i)
                    {
                        if (valTweeners[i].tweenGroup == pageTweener.tweenGroup)
                        {
                            // Grouped tweeners start 0.5 s earlier and run for 0.25 s; this
                            // happens only on the first page change, because setUpTweens then
                            // stays true.
                            valTweeners[i].delay -= 0.5f;
                            valTweeners[i].Duration = 0.25f;
                        }
                    }
                    setUpTweens = true;
                }              

                pageTweener.Play(false);
                yield return new WaitForSeconds(0.54f);
                UpdateCallToAction();
                pageTweener.Play(true);
                // The optional audio trigger fires once the new page starts tweening in.
                if(uiAudioTrigger != null)
                {
                    uiAudioTrigger.OnCustomTrigger();
                }
            }
            else
            {
                Debug.Log("Page tweener = null");
                UpdateCallToAction();
            }            
        }

        public void OnBibleChapterIncreaseButtonPress()
        {
            // The index stays within the template list; despite their names, these handlers page
            // through templates.
            if (currentIndex < CallToActionTemplates.Count - 1)
            {
                ++currentIndex;
                StartCoroutine(PlayPageChangeTween());
            }
        }

        public void OnBibleChapterDecreaseButtonPress()
        {
            if (currentIndex > 0)
            {
                --currentIndex;
                StartCoroutine(PlayPageChangeTween());
            }
        }

        private void RemoveCurrentJournalPage()
        {
            if (CurrentPanel != null)
            {
                NGUITools.Destroy(CurrentPanel);
            }
        }


        private string GetChapterHeaderForCurrentPageset()
        {
            return "Make a Difference in Your World";
        }

        public void EmailButtonPress()
        {
            Debug.Log("So you want to send an email...");
        }
    }
}
