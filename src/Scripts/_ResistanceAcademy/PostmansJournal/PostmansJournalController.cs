/*
 * Shows a paged journal built from TemplateAssets, where each asset supplies two pages: slot A at
 * even indices and slot B at odd ones. Each page change destroys the current page object and
 * instantiates the matching JournalTemplates prefab under parentObject. The new page is filled
 * with that slot's module data, with a backward and a forward page tween around the swap.
 * currentIndex runs from 0 to twice the asset count minus one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ResistanceAcademy
{
    public class PostmansJournalController : LearningToolPanel
    {
        [SerializeField] private GameObject parentObject;
        [SerializeField] private UILabel ChapterLabel;
        [SerializeField] private UILabel bibleTextLabel;
        [SerializeField] private UIScrollView journalScrollview;
        [SerializeField] private UIPlayTween pageTweener;
        [SerializeField] private List<GameObject> JournalTemplates;
        [SerializeField] private List<TemplateAsset> TemplateAssets;
        [SerializeField] private UIPanel ScrollviewPanel;


        /// <summary>
        /// Set once the page tweens have been shortened, so the shortening is not applied again.
        /// </summary>
        private bool setUpTweens;
        int currentIndex;
        BibleBookInfo bibleData;

        /// <summary>
        /// Maps a page index to its asset: odd indices round down to even, then halve. For example,
        /// 0 and 1 give asset 0, 2 and 3 give asset 1, and 5 becomes 4 and then 2.
        /// </summary>
        private TemplateAsset TemplateDataForCurrentIndex
        {
            get
            {
                int fixedCurrentIndex = currentIndex;
                if (fixedCurrentIndex % 2 != 0)
                    fixedCurrentIndex--;

                if (fixedCurrentIndex != 0)
                    fixedCurrentIndex /= 2;

                return TemplateAssets[fixedCurrentIndex];
            }
        }

        protected override ToolType Tool
        {
            get
            {
                return ToolType.PostmansJournal;
            }
        }

        private GameObject JournalPage;

        private void Awake()
        {
            currentIndex = 0;
            if (journalScrollview)
            {
                journalScrollview.ResetPosition();
            }
        }

        private void Start()
        {
            // Raises the journal panel to depth 900.
            panel.depth = 900;

            Invoke("UpdatePostmansJournal", 0.56f); // Delayed because journal won't properly fill on first load
        }


        /// <summary>
        /// Rebuilds the page at the current index.
        /// </summary>
        public void SetChapters(int[] chapters)
        {
            UpdatePostmansJournal();
        }

        public override void Show()
        {
            base.Show();
            AudioService.Instance.SFX.PlaySound("SND_UI_RA_ThemeMachine-QuestionIn", transform, 1, 0, true);
            AudioService.Instance.UI.PlayUIAudio("BibleReaderChangePage", 0.4f);
        }

        /// <summary>
        /// Destroys any previous page before building the one for currentIndex. The scroll view is
        /// reset both before and after the new page is added and filled.
        /// </summary>
        private void UpdatePostmansJournal()
        {
            NGUITools.Destroy(JournalPage);

            int templateID = GetTemplateIDForCurrentIndex();
            List<ModuleData> ModuleData = GetModuleDataForCurrentIndex();

            if (journalScrollview)
            {
                journalScrollview.ResetPosition();
            }

            JournalPage = NGUITools.AddChild(parentObject, JournalTemplates[templateID]);
                JournalPage.GetComponent<Template>().Fill(ModuleData);

            if (journalScrollview)
            {
                journalScrollview.ResetPosition();
            }

            if (ChapterLabel)
            {
                ChapterLabel.text = GetChapterHeaderForCurrentPageset();
            }
        }


        private void RemoveCurrentJournalPage()
        {

            if (JournalPage != null)
            {
                NGUITools.Destroy(JournalPage);
            }
        }

        private int GetTemplateIDForCurrentIndex()
        {

            if (currentIndex % 2 == 0)
            {
                return TemplateDataForCurrentIndex.SlotATemplateID;
            }
            else
            {
                return TemplateDataForCurrentIndex.SlotBTemplateID;
            }
        }

        private List<ModuleData> GetModuleDataForCurrentIndex()
        {

            if (currentIndex % 2 == 0)
            {
                return TemplateDataForCurrentIndex.SlotA;
            }
            else
            {
                return TemplateDataForCurrentIndex.SlotB;
            }
        }

        private string GetChapterHeaderForCurrentPageset()
        {
            // Both pages of a pair share this header, taken from the first module of slot A. An
            // empty header falls back to "Postmans Journal".
            string headerString = TemplateDataForCurrentIndex.SlotA[0].Header;
            if (headerString.Length <= 0)
            {
                headerString = "Postmans Journal";
            }
            return headerString;
        }

        void UpdatePostmansJournal(int chapter)
        {
        }


        /// <summary>
        /// Removes the current page, plays the page tween backward, and waits 0.54s. It then builds
        /// the new page and plays the tween forward. Without a page tweener, the page is rebuilt at
        /// once.
        /// </summary>
        IEnumerator PlayPageChangeTween()
        {
            if (pageTweener != null)
            {
                RemoveCurrentJournalPage();

                if (!setUpTweens)
                {
                    // Shorten the duration of the tweens.
                    UIValueTweener[] tweeners = GetComponentsInChildren<UIValueTweener>();
                    for (int i = 0; i < tweeners.Length; i++)
                    {
                        // On first use, every tweener in the page tween's group starts 0.5s
                        // earlier and lasts 0.25s.
                        if (tweeners[i].tweenGroup == pageTweener.tweenGroup)
                        {
                            tweeners[i].delay -= 0.5f;
                            tweeners[i].Duration = 0.25f;
                        }
                    }
                    setUpTweens = true;
                }

                if (bibleTextLabel)
                    bibleTextLabel.overflowMethod = UILabel.Overflow.ClampContent; // remove resizing

                pageTweener.Play(false); // Backwards play
                AudioService.Instance.UI.PlayUIAudio("BibleReaderChangePage", 0.4f);

                yield return new WaitForSeconds(0.54f);

                UpdatePostmansJournal();
                pageTweener.Play(true); // Forwards play
            }
            else
            {
                Debug.Log("Page tweener = null");
                UpdatePostmansJournal();
            }
        }

        public void NextPagePress()
        {
            // The highest index is TemplateAssets.Count * 2 - 1, so 3 assets give pages 0 to 5.
            if (currentIndex < TemplateAssets.Count * 2 - 1)
            {
                currentIndex++;
                StartCoroutine(PlayPageChangeTween());
            }
        }
        public void PreviousPagePress()
        {
            if (currentIndex > 0)
            {
                currentIndex--;
                StartCoroutine(PlayPageChangeTween());
            }
        }

    
        public void OnBibleButtonPress()
        {
            if (parentObject)
            {
                // Toggles the page container's visibility.
                parentObject.SetActive(!parentObject.activeSelf);
            }
        }

        public void GoToFirstPage()
        {
            if (currentIndex != 0)
            {
                currentIndex = 0;
                StartCoroutine(PlayPageChangeTween());
            }
        }

        public void GoToLastPage()
        {
            if (currentIndex < TemplateAssets.Count * 2 - 1)
            {
                currentIndex = TemplateAssets.Count * 2 - 1;
                StartCoroutine(PlayPageChangeTween());
            }
        }

        public void SetLabelOverflowToResizeHeight()
        {
            // Restores height resizing and updates the label's collider, but only when the label
            // is taller than 10 units.
            if (bibleTextLabel && bibleTextLabel.height > 10)
            {
                bibleTextLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
                bibleTextLabel.ResizeCollider();
            }
        }
    }
}
