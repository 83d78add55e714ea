/*
 * Button for one chapter definition. Initialize stores the chapter and callback and shows the
 * chapter's display name. A press sends the chapter back, and SetSelected disables the button
 * while its chapter is selected.
 */
using System;

using UnityEngine;

namespace ResistanceAcademy
{
    public class ChapterButtonController : MonoBehaviour
    {
        [SerializeField]
        private UILabel titleLabel;

        [SerializeField]
        private UIButton button;

        private ChapterDefinition chapter;
        private Action<ChapterDefinition> onSelect;
        public ChapterDefinition Chapter { get { return chapter;} }
        
        public void Initialize(ChapterDefinition chapter, Action<ChapterDefinition> onSelect)
        {
            // A null chapter leaves the button unbound, so presses do nothing.
            if(chapter == null)
                return;

            this.chapter = chapter;
            this.onSelect = onSelect;

            if(titleLabel)
            {
                titleLabel.text = chapter.DisplayableName;
            }
        }

        public void SetSelected(bool selected)
        {
            if(!button)
                return;

            button.isEnabled = !selected;
        }

        public void OnChapterButtonPress()
        {
            if(onSelect != null)
            {
                onSelect(chapter);
            }
        }
    }
}
