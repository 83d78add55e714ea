/*
 * Pairs an activity's definition with one user's progress on it, building both from an SFS object
 * that holds them under "activity" and "userActivity".
 */
using Sfs2X.Entities.Data;

namespace ResistanceAcademy
{
    public class ActivityData
    {
        public UserActivityData UserActivity { get; private set; }

        public ActivityDefinition ActivityDefinition { get; private set; }

        private ActivityData() { }

        public ActivityData(ActivityDefinition definition, UserActivityData userData) : this()
        {
            UserActivity = userData;
            ActivityDefinition = definition;
        }

        public static ActivityData FromSFSObject(ISFSObject obj)
        {
            if (obj == null) return null;

            ActivityData data = new ActivityData();
            data.ActivityDefinition = ActivityDefinition.FromSFSObject(obj.GetSFSObject("activity"));
            // The definition is read first because its type decides which progress class is built;
            // without it the whole result is null.
            if (data.ActivityDefinition == null) return null;
            // A missing "userActivity" object leaves UserActivity null, but the data is still
            // returned.
            data.UserActivity = UserActivityData.FromSFSObject(obj.GetSFSObject("userActivity"), data.ActivityDefinition.ActivityType);
            return data;
        }
    }
}
