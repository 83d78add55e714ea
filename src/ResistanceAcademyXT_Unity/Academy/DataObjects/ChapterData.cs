/*
 * Builds a chapter view from one SFS object: the user's chapter state, the chapter definition and
 * the user's activity records, each record matched to its definition by key to learn its activity
 * type.
 */
using Sfs2X.Entities.Data;
using System.Collections.Generic;

namespace ResistanceAcademy
{
    public class ChapterData
    {
        public UserChapterData UserChapter { get; private set; }

        public ChapterDefinition ChapterDefinition { get; private set; }

        public List<UserActivityData> MainUserActivities { get; private set; }

        public static ChapterData FromSFSObject(ISFSObject obj)
        {
            if (obj == null) return null;

            ChapterData data = new ChapterData();
            data.UserChapter = UserChapterData.FromSFSObject(obj.GetSFSObject("userChapter"));
            data.ChapterDefinition = ChapterDefinition.FromSFSObject(obj.GetSFSObject("chapter"));
            ISFSArray activityArray = obj.GetSFSArray("userActivities");
            List<UserActivityData> activities = new List<UserActivityData>();
            // Expects both the "chapter" definition and a "userActivities" array to be present.
            // Records whose key matches no activity in the chapter are skipped, as are records
            // that yield null.
            for (int i = 0; i < activityArray.Count; i++)
            {
                ISFSObject activityObj = activityArray.GetSFSObject(i);
                ActivityDefinition activity;
                // The definition is needed because its ActivityType decides which UserActivityData
                // subclass parses the record.
                if (data.ChapterDefinition.TryGetActivity(activityObj.GetUtfString(UserActivityData.KeyFieldName), out activity))
                {
                    UserActivityData activityData = UserActivityData.FromSFSObject(activityObj, activity.ActivityType);
                    if (activityData != null) activities.Add(activityData);
                }
            }
            data.MainUserActivities = activities;
            return data;
        }
    }
}
