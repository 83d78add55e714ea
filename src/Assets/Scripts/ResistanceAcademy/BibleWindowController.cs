/*
 * Displays one chapter at a time from a book parsed from XML, stepping through a serialized list
 * of chapter numbers. currentBibleChapterIndex indexes bibleChapterNumbers, and that number in
 * turn indexes bibleData.chapters. The button handlers and GotoChapter change the index and start
 * PlayPageChangeTween, which plays the page out, refreshes the text and plays it back in.
 * GotoChapter can also wrap a verse range in bold markup once the new page text is in place.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace ResistanceAcademy
{
    public class BibleWindowController : LearningToolPanel
    {
        [SerializeField]
        private GameObject parentObject;

        [SerializeField]
        private TextAsset bibleXml;

        [SerializeField]
        private UILabel bibleChapterLabel;

        [SerializeField]
        private UILabel bibleTextLabel;

        /// <summary>
        /// Ordered chapter numbers to show; SetChapters can replace this list, and the step and
        /// first/last handlers stay within its bounds.
        /// </summary>
        [SerializeField]
        private int[] bibleChapterNumbers;

        [SerializeField]
        private UIScrollView bibleScrollView;

        [SerializeField]
        private UIPlayTween pageTweener;

        /// <summary>
        /// Set after the first page turn, so the tweener delays and durations are adjusted only
        /// once.
        /// </summary>
        private bool setUpTweens = false;

        protected override ToolType Tool
        {
            get
            {
                return ToolType.BibleReader;
            }
        }

        private int currentBibleChapterIndex;

        private BibleBookInfo bibleData;

        void Awake()
        {
            currentBibleChapterIndex = 0;

            if(bibleXml)
            {
                // Without a TextAsset, bibleData stays null and UpdateBibleChapterDisplay returns
                // early, leaving the labels unchanged.
                bibleData = BibleUtility.ParseXMLAndBuildChapter(bibleXml);
            }

            if (bibleScrollView != null)
            {
                bibleScrollView.ResetPosition();
            }

            UpdateBibleChapterDisplay();
        }

        private void Start()
        {
            panel.depth = 900;
        }

        public void SetChapters(int[] chapters)
        {
            bibleChapterNumbers = chapters;
            UpdateBibleChapterDisplay();
        }

        public override void Show()
        {
            base.Show();

            AudioService.Instance.SFX.PlaySound("SND_UI_RA_ThemeMachine-QuestionIn", transform);
            AudioService.Instance.UI.PlayUIAudio("BibleReaderChangePage", 0.4f);
        }

        private void UpdateBibleChapterDisplay()
        {
            if (null == bibleData)
            {
                return;
            }

            // An index outside the list leaves the display as it was; this includes -1 from an
            // unlisted chapter in GotoChapter.
            if ((currentBibleChapterIndex < 0) || (currentBibleChapterIndex > bibleChapterNumbers.Length - 1))
            {
                return;
            }

            int chapter = bibleChapterNumbers[currentBibleChapterIndex];
            if (null != bibleChapterLabel)
            {
                // Shows the book name and chapter number in upper case, so chapter 12 of a
                // bookName of Genesis shows GENESIS CHAPTER 12.
                bibleChapterLabel.text = string.Format("{0} Chapter {1}", bibleData.bookName, chapter).ToUpper();
            }

            // The scroll view is reset both before and after the text changes, so the new chapter
            // starts from the reset position.
            if (bibleScrollView != null)
            {
                bibleScrollView.ResetPosition();
            }

            if (bibleTextLabel != null)
            {
                // chapters is indexed by chapter number, not by position in bibleChapterNumbers.
                bibleTextLabel.text = bibleData.chapters [chapter];
            }

            if (bibleScrollView != null)
            {
                bibleScrollView.ResetPosition();
            }     

        }

        /// <summary>
        /// Shows the given chapter number directly, bypassing currentBibleChapterIndex.
        /// </summary>
        private void UpdateBibleChapterDisplay(int chapter)
        {           


            if (null != bibleChapterLabel)
            {
                bibleChapterLabel.text = string.Format("{0} Chapter {1}", bibleData.bookName, chapter).ToUpper();
            }

            if (bibleScrollView != null)
            {
                bibleScrollView.ResetPosition();
            }

            if (bibleTextLabel != null)
            {
                bibleTextLabel.text = bibleData.chapters [chapter];
            }

            if (bibleScrollView != null)
            {
                bibleScrollView.ResetPosition();
            }     

        }

        IEnumerator PlayPageChangeTween()
        {
            if (pageTweener != null)
            {
                if (!setUpTweens)
                {
                    // Tweeners that share pageTweener's group start 0.5 s earlier and last 0.25 s,
                    // which matches the 0.25 s wait below before the text swap.
                    var valTweeners = GetComponentsInChildren<UIValueTweener>();
                    for (int i = 0; i < valTweeners.Length; ++i)
                    {
                        if (valTweeners [i].tweenGroup == pageTweener.tweenGroup)
                        {
                            valTweeners [i].delay -= 0.5f;
                            valTweeners [i].Duration = 0.25f;
                        }
                    }
                    setUpTweens = true;
                }

                if (bibleTextLabel != null)
                {
                    // The label is clamped during the transition; SetLabelOverflowToResizeHeight
                    // switches it back to ResizeHeight.
                    bibleTextLabel.overflowMethod = UILabel.Overflow.ClampContent;
                }
                
                pageTweener.Play(false);
                AudioService.Instance.UI.PlayUIAudio("BibleReaderChangePage", 0.1f);            
                // The group plays in reverse, the text swaps 0.25 s later, and then the group
                // plays forward to reveal the new page.
                yield return new WaitForSeconds(0.25f);
                UpdateBibleChapterDisplay();
                pageTweener.Play(true);
            }
            else
            {
                // Without a tweener, the page changes at once.
                UpdateBibleChapterDisplay();
            }
        }

        public void OnBibleChapterIncreaseButtonPress()
        {
            // Steps stop at the ends of the list instead of wrapping around.
            if (currentBibleChapterIndex < bibleChapterNumbers.Length - 1)
            {
                ++currentBibleChapterIndex;
                StartCoroutine(PlayPageChangeTween());
            }
        }

        public void OnBibleChapterDecreaseButtonPress()
        {
            if (currentBibleChapterIndex > 0)
            {
                --currentBibleChapterIndex;
                StartCoroutine(PlayPageChangeTween());
            }
        }

        public void OnBibleButtonPress()
        {
            if (parentObject != null)
            {
                parentObject.SetActive(!parentObject.activeSelf);
            }
        }

        /// <summary>
        /// Jumps to a chapter number and can bold a verse range. When the page changes,
        /// highlighting waits for the page-turn coroutine, so it applies to the new text instead of
        /// being overwritten by the swap. On the same page it is applied directly. A start below
        /// zero, including the default -1, skips highlighting.
        /// </summary>
        public void GotoChapter(int chapter, int highlightVerseStart = -1, int highlightVerseEnd = -2)
        {
            int chapterIndex = GetChapterIndex(chapter);

            if (currentBibleChapterIndex != chapterIndex)
            {
                currentBibleChapterIndex = chapterIndex;
                if (highlightVerseStart >= 0)
                {
                    StartCoroutine(HighlightAfterPageChange(highlightVerseStart.ToString(), highlightVerseEnd.ToString()));
                    return;
                }
                StartCoroutine(PlayPageChangeTween());
            }

            if (highlightVerseStart >= 0)
            {
                bibleTextLabel.text = HighlightVerse(bibleTextLabel.text, highlightVerseStart.ToString(), highlightVerseEnd.ToString());
            }
        }

        private IEnumerator HighlightAfterPageChange(string strStart, string strEnd)
        {
            yield return StartCoroutine(PlayPageChangeTween());
            bibleTextLabel.text = HighlightVerse(bibleTextLabel.text, strStart, strEnd);
        }

        /// <summary>
        /// Maps fixed chapter numbers to list positions, for example 7 to 0, 12 to 1 and 22 to 7;
        /// any other number is logged and gives -1.
        /// </summary>
        private int GetChapterIndex(int chapter)
        {
            if (chapter == 7)
            {
                return 0;
            }
            else if (chapter == 12)
            {
                
                return 1;
            }
            else if (chapter == 13)
            {
                
                return 2;
            }
            else if (chapter == 14)
            {
                
                return 3;
            }
            else if (chapter == 15)
            {
                
                return 4;
            }
            else if (chapter == 16)
            {
                
                return 5;
            }
            else if (chapter == 19)
            {
                
                return 6;
            }
            else if (chapter == 22)
            {
                
                return 7;
            }

            Debug.LogError("Chapter " + chapter + " unaccounted for.");

            return -1;
        }

        
        /// <summary>
        /// Inserts [b] before the first occurrence of strStart and [/b] before the first occurrence
        /// of strEnd after it, then returns the source. For example, with start "2" and end "3", "2
        /// text 3 text" becomes "[b]2 text [/b]3 text". The source is returned unchanged unless
        /// both strings occur.
        /// </summary>
        public static string HighlightVerse(string strSource, string strStart, string strEnd)
        {
            Debug.Log(strSource.Contains(strStart));
            Debug.Log(strStart);
            Debug.Log(strSource.Contains(strEnd));
            Debug.Log(strEnd);
            if (strSource.Contains(strStart) && strSource.Contains(strEnd))
            {
                int start_point = strSource.IndexOf(strStart, 0) + strStart.Length;
                strSource = strSource.Insert(start_point - strStart.Length, "[b]");
                // start_point still points just past strStart in the old string; adding 3 for the
                // inserted "[b]" moves it just past strStart in the new one.
                int end_point = strSource.IndexOf(strEnd, start_point + 3);
                strSource = strSource.Insert(end_point, "[/b]");

                return strSource;
            }

            return strSource;
        }

        public void GoToFirstChapter()
        {
            if (currentBibleChapterIndex != 0)
            {
                currentBibleChapterIndex = 0;
                StartCoroutine(PlayPageChangeTween());
            }            
        }

        public void GoToLastChapter()
        {
            // With an empty list the target index is -1, which the display's range check ignores.
            if (currentBibleChapterIndex != bibleChapterNumbers.Length - 1)
            {
                currentBibleChapterIndex = bibleChapterNumbers.Length - 1;
                StartCoroutine(PlayPageChangeTween());
            }            
        }

        public void SetLabelOverflowToResizeHeight()
        {
            // Switches only once the label is taller than 10, and resizes its collider to fit the
            // new text area.
            if (bibleTextLabel && (bibleTextLabel.height > 10))
            {
                bibleTextLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
                bibleTextLabel.ResizeCollider();
            }
        }
    }
}
