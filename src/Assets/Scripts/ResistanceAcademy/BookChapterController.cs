/*
 * Pages through a book made of BookPageController pages, each identified by a serialized id. Awake
 * hides the book and every page, then shows the first page. Show opens the book and pushes chapter
 * data to every page. The prev and next buttons move one list position and clamp at the ends.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ResistanceAcademy
{
    public class BookChapterController : MonoBehaviour
    {
        [SerializeField]
        private GameObject parentObj;

        [SerializeField]
        private List<BookPageRef> pages;

        private BookPageRef currentPage;
        
        void Awake()
        {
            Hide();

            foreach(var page in pages)
            {
                page.controller.Show(false);
            }

            ChangePage(0);
        }

        public void Show(IEnumerable<ChapterData> chapters)
        {
            if(parentObj)
                parentObj.SetActive(true);

            foreach(var page in pages)
            {
                page.controller.UpdateActivities(chapters);
            }
        }

        private void Hide()
        {
            if(parentObj)
                parentObj.SetActive(false);
        }

        private void ChangePage(int pageNum)
        {
            if(currentPage != null)
                currentPage.controller.Show(false);

            if(pages.Count <= 0)
                return;

            // Pages are looked up by id, not by list index. If the id is unknown and a page was
            // already current, nothing is shown, because that page was hidden above. Otherwise it
            // falls back to the first page.
            var newPage = pages.Find((p) => { return p.id == pageNum; });
            if(newPage == null)
            {
                if(currentPage != null)
                    return;

                newPage = pages[0];
            }

            currentPage = newPage;
            if(currentPage != null)
                currentPage.controller.Show(true);
        }

        private int GetNextPageId(bool forward)
        {
            if(currentPage == null)
            {
                if(pages.Count <= 0)
                    return -1;

                return pages[0].id;
            }
            
            int currentIndex = pages.IndexOf(currentPage);

            // Steps one position in list order and clamps, so pressing next on the last of 3 pages
            // stays at index 2, and the same page is hidden and shown again.
            currentIndex += forward ? 1 : -1;
            if(currentIndex < 0)
                currentIndex = 0;
            else if(currentIndex >= pages.Count)
                currentIndex = pages.Count - 1;

            return pages[currentIndex].id;
        }
        
        public void OnPrevButtonPress()
        {
            ChangePage(GetNextPageId(false) );
        }

        public void OnNextButtonPress()
        {
            ChangePage(GetNextPageId(true));
        }

        public void OnClosePress()
        {
            Hide();
        }

        [Serializable]
        private class BookPageRef
        {
            public int id;
            public BookPageController controller;
        }
    }
}
