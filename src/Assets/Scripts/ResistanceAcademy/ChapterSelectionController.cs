/*
 * Builds a horizontal row of chapter buttons keyed by chapter key and tracks which chapter is
 * selected. Selecting a chapter, by a press or by SelectChapter, re-enables the old button,
 * disables the new one and asks Overwatch.instance to load the chapter.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ResistanceAcademy
{
    public class ChapterSelectionController : MonoBehaviour
    {
        [SerializeField]
        private GameObject chapterParent;

        [SerializeField]
        private ChapterButtonController chapterSelectorPrefab;

        [SerializeField]
        private float gapBetweenSelectors = 450f;

        private ChapterDefinition selectedChapter;
        
        private Dictionary<string, ChapterButtonController> chapterButtons;

        private int NumChapters { get { return chapterButtons.Count; } }

        private void Awake()
        {
            chapterButtons = new Dictionary<string, ChapterButtonController>();
        }

        public void AddChapterButton(ChapterDefinition chapter)
        {
            if(chapter == null || !chapterSelectorPrefab)
                return;

            if(chapterButtons.ContainsKey(chapter.Key))
                return;

            ChapterButtonController selector = GameObject.Instantiate(chapterSelectorPrefab);
            if(!selector)
                return;

            selector.Initialize(chapter, OnChapterSelect);

            // Local scale is saved before reparenting and restored after, because setting
            // transform.parent keeps the world scale.
            Vector3 defaultScale = selector.transform.localScale;

            selector.transform.parent = chapterParent.transform;
            // The next slot is the current count times the gap, so with the default 450 the third
            // button is placed at x = 900.
            selector.transform.localPosition = new Vector3(NumChapters * gapBetweenSelectors, 0, 0);
            selector.transform.localRotation = Quaternion.identity;
            selector.transform.localScale = defaultScale;

            chapterButtons.Add(chapter.Key, selector);
        }

        public void SelectChapter(ChapterDefinition chapter)
        {
            if(chapter == null)
                return;

            OnChapterSelect(chapter);
        }

        private void OnChapterSelect(ChapterDefinition chapter)
        {
            // Reselecting the current chapter is ignored, compared by reference, so it causes no
            // reload.
            if(selectedChapter == chapter || chapter == null)
                return;

            if(!chapterButtons.ContainsKey(chapter.Key))
            {
                Debug.LogError("[RES.BRIDGE] Could not switch to chapter " + chapter.Key + ", not being controlled by this controller");
                return;
            }

            ChapterButtonController check;
            if(selectedChapter != null)
            {
                check = chapterButtons[selectedChapter.Key];
                if(check)
                {
                    check.SetSelected(false);
                }
            }

            check = chapterButtons[chapter.Key];
            if(check)
            {
                check.SetSelected(true);
            }

            // The new selection is recorded after the load request, and only for chapters that
            // have a button here.
            Overwatch.instance.LoadChapter(chapter, false);
            selectedChapter = chapter;
        }
    }
}
