/*
 * Loads chapter data for each serialized key, one request at a time, and hands the collected list
 * to the book when pressed. The button stays disabled while loading runs.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

namespace ResistanceAcademy
{
    public class BookChapterSelectorController : MonoBehaviour
    {
        [SerializeField]
        private GameObject parentObj;

        [SerializeField]
        private UIButton button;

        [SerializeField]
        private BookChapterController book;

        [SerializeField]
        private string[] chapterKeys;

        private List<ChapterData> chapters;

        public void Initialise()
        {
            chapters = new List<ChapterData>();
            StartCoroutine(LoadChaptersCoroutine());
        }

        private IEnumerator LoadChaptersCoroutine()
        {
            if(button)
                button.isEnabled = false;

            chapters.Clear();

            foreach(string chapterKey in chapterKeys)
            {
                bool waiting = true;
                // The callback clears the wait flag and appends the result. The loop below yields
                // once per frame until that happens, so chapters are added in key order.
                TAExtensionRequestUtility.GetRAChapterData(Singleton<GameCore>.Instance.SmartFox, (d) => 
                    { waiting = false; chapters.Add(d); }, chapterKey);

                while(waiting)
                {
                    yield return null;
                }
            }

            if(button)
                button.isEnabled = true;
        }

        public void OnBookPress()
        {
            if(book)
                book.Show(chapters);
        }
    }
}
