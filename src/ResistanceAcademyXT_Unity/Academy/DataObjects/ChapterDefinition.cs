/*
 * Holds a chapter's key, display name and ordered activity definitions. It converts them to and
 * from an SFS object whose "activities" array carries each definition in its own SFS form.
 * TryGetActivity looks up an activity by key.
 */
using Sfs2X.Entities.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ResistanceAcademy
{
    public class ChapterDefinition
    {
        private const string KeyFieldName = "key";
        private const string DisplayableNameFieldName = "name";
        private const string ActivitiesFieldName = "activities";

        public string Key { get; private set; }

        public string DisplayableName { get; private set; }

        public ReadOnlyCollection<ActivityDefinition> Activities
        {
            get { return readonlyActivities; }
        }

        /// <summary>
        /// The constructor replaces this initial list with its argument, so the chapter keeps the
        /// caller's list object itself.
        /// </summary>
        readonly List<ActivityDefinition> activities = new List<ActivityDefinition>();
        /// <summary>
        /// A read-only wrapper over that same list. Outside code cannot change the activities
        /// through it, but changes the caller makes to the original list still show through.
        /// </summary>
        readonly ReadOnlyCollection<ActivityDefinition> readonlyActivities;

        public ChapterDefinition(string key, string displayableName, List<ActivityDefinition> activities)
        {
            Key = key;
            DisplayableName = displayableName;
            this.activities = activities;
            readonlyActivities = new ReadOnlyCollection<ActivityDefinition>(this.activities);
        }

        public ISFSObject ToSFSObject()
        {
            ISFSObject obj = new SFSObject();
            obj.PutUtfString(KeyFieldName, Key);
            obj.PutUtfString(DisplayableNameFieldName, DisplayableName);
            ISFSArray activityArray = new SFSArray();
            foreach (ActivityDefinition activity in activities)
            {
                // Every activity is written with isMain set to true.
                activityArray.AddSFSObject(activity.ToSFSObject(true));
            }
            obj.PutSFSArray(ActivitiesFieldName, activityArray);
            return obj;
        }

        public static ChapterDefinition FromSFSObject(ISFSObject obj)
        {
            if (obj == null) return null;

            List<ActivityDefinition> activities = new List<ActivityDefinition>();
            // Each element goes through ActivityDefinition.FromSFSObject, which throws on an
            // unknown type, so one bad entry fails the whole chapter.
            foreach (ISFSObject activityObj in obj.GetSFSArray(ActivitiesFieldName))
            {
                activities.Add(ActivityDefinition.FromSFSObject(activityObj));
            }
            return new ChapterDefinition(obj.GetUtfString(KeyFieldName), obj.GetUtfString(DisplayableNameFieldName), activities);
        }

        public bool TryGetActivity(string activityKey, out ActivityDefinition activity)
        {
            // Returns the first activity whose key equals activityKey, so with two activities
            // sharing a key the earlier one in the list wins. With no match, activity is null and
            // the result is false.
            activity = activities.Find(a => a.Key == activityKey);
            return activity != null;
        }
    }
}
