/*
 * Fills a book page's activity slots from chapter data. For every activity definition in every
 * chapter, the slot with a matching key, if there is one, is shown with that definition. It is
 * paired with the chapter's main user record for the same key.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ResistanceAcademy
{
    public class BookPageController : MonoBehaviour
    {
        [SerializeField]
        private GameObject parentObj;

        [SerializeField]
        private List<ActivityObjRef> activityRefs;

        public void UpdateActivities(IEnumerable<ChapterData> chapters)
        {
            if(chapters == null)
                return;

            foreach(var chapter in chapters)
            {
                foreach(var activityDef in chapter.ChapterDefinition.Activities)
                {
                    Debug.Log("Rolling through a chapter activity");
                    Debug.Log("//" + activityDef.ActivityType );
                    var objRef = activityRefs.Find( (r) => { return r.Key == activityDef.Key; } );
                    if(objRef != null)
                    {
                        // Find returns null when the user has no record for this key, and
                        // BookPageActivityController.Show then treats the activity as complete.
                        UserActivityData userData = chapter.MainUserActivities.Find( (ua) => { return ua.Key == activityDef.Key; });
                        
                        objRef.Controller.Show(new ActivityData(activityDef, userData));
                    }
                }                
            }
        }

        public void Show(bool show)
        {
            if(parentObj)
                parentObj.SetActive(show);
        }

        [Serializable]
        private class ActivityObjRef
        {
            public string Key;
            public BookPageActivityController Controller;
        }
    }
}
