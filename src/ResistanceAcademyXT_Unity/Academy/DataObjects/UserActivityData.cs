/*
 * Base class for a user's progress on one activity. ToSFSObject stores the key, a completion flag
 * and a "details" XML string that each subclass fills through AddToDetailsNode. The record holds
 * no type of its own, so FromSFSObject chooses the subclass from an activity type supplied by the
 * caller. It then restores the common fields and passes the parsed details to FillWithDetailsNode.
 */
using Sfs2X.Entities.Data;
using UnityEngine;

namespace ResistanceAcademy
{
    public abstract class UserActivityData
    {
        /// <summary>
        /// Public so that ChapterData can read the key of a raw record before the subclass is
        /// chosen.
        /// </summary>
        public const string KeyFieldName = "key";
        private const string IsCompleteFieldName = "isComplete";
        private const string DetailsFieldName = "details";
        private const string DetailsNodeName = "details";

        public string Key { get; private set; }

        public bool IsComplete { get; private set; }

        /// <summary>
        /// On an existing object, completion can only be set, never cleared.
        /// </summary>
        public void MarkAsComplete()
        {
            IsComplete = true;
        }

        public ISFSObject ToSFSObject()
        {
            ISFSObject obj = new SFSObject();
            // A null key is left out of the object rather than written.
            if (Key != null) obj.PutUtfString(KeyFieldName, Key);
            obj.PutBool(IsCompleteFieldName, IsComplete);
            XMLNode node = new XMLNode(DetailsNodeName);
            AddToDetailsNode(node);
            obj.PutUtfString(DetailsFieldName, node.ToString());
            return obj;
        }

        public static UserActivityData FromSFSObject(ISFSObject obj, ActivityType type)
        {
            if (obj == null) return null;

            UserActivityData data;
            // The type must come from the matching activity definition; an unlisted type throws
            // NotSupportedException.
            switch (type)
            {
                case ActivityType.ComparisonEngine:
                    data = new UserComparisonEngineData();
                    break;
                case ActivityType.Workbook:
                    data = new UserWorkbookData();
                    break;
                case ActivityType.ActionLearning:
                    data = new UserActionLearningData();
                    break;
                case ActivityType.FictionEngine:
                    data = new UserActionLearningData();
                    break;
                case ActivityType.ThemeMachine:
                    data = new UserThemeMachineData();
                    break;
                default:
                    throw new System.NotSupportedException();
            }

            if (data == null) return null;
            data.Key = obj.GetUtfString(KeyFieldName);
            data.IsComplete = obj.GetBool(IsCompleteFieldName);
            string details = obj.GetUtfString(DetailsFieldName);
            // Empty or missing details leave the subclass fields at their defaults.
            if (!string.IsNullOrEmpty(details))
            {
                data.FillWithDetailsNode(Xml.XMLNodeHandler.convert(details));
            }

            return data;
        }

        protected abstract void AddToDetailsNode(XMLNode node);

        protected abstract void FillWithDetailsNode(XMLNode node);
    }
}
