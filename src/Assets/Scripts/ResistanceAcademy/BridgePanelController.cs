/*
 * Panel that links the chapter, activity and book selectors. Initialize stores and activates a
 * companion UI object and starts the book selector's chapter loading. Hide deactivates that object
 * before the base hide. ShowActivities forwards to the activity list only when both the list and
 * the input exist.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ResistanceAcademy
{
    using Requests;
	
    public class BridgePanelController : UIGamePanel
    {
        [SerializeField]
        private ChapterSelectionController chapterSelection;

        [SerializeField]
        private ActivitySelectionController activitySelection;

        [SerializeField]
        private BookChapterSelectorController bookChapterSelectorController;

        public BibleWindowController bibleWindowController;
        
        private GameObject laurentUIParent;

        public override void Hide()
        {
            if(laurentUIParent)
                laurentUIParent.SetActive(false);
            base.Hide();
        }

        public void Initialize(GameObject laurentUIParent)
        {
            this.laurentUIParent = laurentUIParent;
            if(this.laurentUIParent)
                this.laurentUIParent.SetActive(true);        

            if (bookChapterSelectorController != null)
            {
                bookChapterSelectorController.Initialise();
            }
        }

        public void ShowActivities(IEnumerable<ActivityData> activities)
        {
            // A null argument returns before the activity list is touched, so its existing buttons
            // stay.
            if (!activitySelection || activities == null)
                return;

            activitySelection.ShowActivities(activities);
        }
        public void OnExitButtonPress()
        {
           
        }
    }

    
}
