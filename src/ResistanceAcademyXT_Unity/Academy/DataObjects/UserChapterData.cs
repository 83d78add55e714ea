/*
 * Holds whether a chapter is unlocked for the user and moves that single flag to and from an SFS
 * object under "isUnlocked".
 */
using Sfs2X.Entities.Data;

namespace ResistanceAcademy
{
    public class UserChapterData
    {
        #region Field Names
        private const string IsUnlockedFieldName = "isUnlocked";
        #endregion Field Names

        /// <summary>
        /// Set only through FromSFSObject, so an instance created directly reads false.
        /// </summary>
        public bool IsUnlocked { get; private set; }

        public ISFSObject ToSFSObject()
        {
            ISFSObject obj = new SFSObject();
            obj.PutBool(IsUnlockedFieldName, IsUnlocked);
            return obj;
        }

        public static UserChapterData FromSFSObject(ISFSObject obj)
        {
            if (obj == null) return null;

            UserChapterData data = new UserChapterData();
            if (data == null) return null;
            data.IsUnlocked = obj.GetBool(IsUnlockedFieldName);
            return data;
        }
    }
}
