/*
 * Base class for all activity definitions and their SFS serialization. Common fields (key, index,
 * prerequisite key, type code, main flag) go into plain SFS fields. The description, reward
 * package and any subclass fields go into one XML string under "details", written through the
 * overridable AddToDetailsNode and read through FillWithDetailsNode. FromSFSObject reads the
 * integer type code, creates the matching subclass and then fills it. Subclasses extend the
 * details by calling the base method and then adding their own nodes.
 */
using Sfs2X.Entities.Data;

namespace ResistanceAcademy
{
    public abstract class ActivityDefinition
    {
        private const string KeyFieldName = "key";
        private const string IndexFieldName = "index";
        private const string ActivityTypeFieldName = "type";
        private const string IsMainFieldName = "isMain";
        private const string PreReqFieldName = "preReq";
        private const string DetailsFieldName = "details";
        private const string DescriptionAttributeName = "desc";
        private const string DetailsNodeName = "details";
        /// <summary>
        /// Two-letter type codes used only by the private string converters; the SFS form stores
        /// the type as an int.
        /// </summary>
        private const string ActivityTypeName_ComparisonEngine = "CE";
        private const string ActivityTypeName_Workbook = "WB";
        private const string ActivityTypeName_ActionLearning = "AL";
        private const string ActivityTypeName_FactOrFiction = "FF";
        private const string ActivityTypeName_ThemeMachine = "TM";

        public abstract ActivityType ActivityType { get; }
        public abstract ToolType ToolType { get; }
        public string Key { get; set; }
        public string Description { get; set; }
        public int IndexInChapter { get; set; }
        public string PreReqKey { get; set; }
        /// <summary>
        /// Written into the details XML and read back from its first "package" node.
        /// </summary>
        public Item.Package Rewards { get; set; }

        /// <summary>
        /// isMain is only written; FromSFSObject does not read it back.
        /// </summary>
        public ISFSObject ToSFSObject(bool isMain)
        {
            ISFSObject obj = new SFSObject();
            obj.PutUtfString(KeyFieldName, Key);
            obj.PutInt(IndexFieldName, IndexInChapter);
            obj.PutUtfString(PreReqFieldName, PreReqKey);
            // The type is written as the enum's integer value and cast back on read, so the enum
            // values must keep their numbers.
            obj.PutInt(ActivityTypeFieldName, (int)ActivityType);
            obj.PutBool(IsMainFieldName, isMain);
            XMLNode node = new XMLNode(DetailsNodeName);
            AddToDetailsNode(node);
            // The whole details tree travels as a single UTF string field.
            obj.PutUtfString(DetailsFieldName, node.ToString());

            return obj;
        }

        /// <summary>
        /// Writes the description text node and then the rewards package; Rewards must be set,
        /// since ToXml is called on it.
        /// </summary>
        protected virtual void AddToDetailsNode(XMLNode node)
        {
            if (node == null) return;
            node.AddTextNode(DescriptionAttributeName, Description);
            node.AddNode(Rewards.ToXml());
        }

        protected virtual void FillWithDetailsNode(XMLNode node)
        {
            if (node == null) return;

            Description = node.GetTextNode(DescriptionAttributeName);
            XMLNode packageNode = node.GetFirstNodeOfType("package");
            Rewards = Item.Package.FromXml(packageNode);
        }

        public static ActivityDefinition FromSFSObject(ISFSObject obj)
        {
            if (obj == null) return null;
            // An unknown type code reaches the default branch and throws NotSupportedException
            // instead of returning null.
            ActivityType activityType = (ActivityType)obj.GetInt(ActivityTypeFieldName);

            ActivityDefinition definition;
            switch (activityType)
            {
                case ActivityType.ComparisonEngine:
                    definition = new ComparisonEngineDefinition();
                    break;
                case ActivityType.Workbook:
                    definition = new WorkbookDefinition();
                    break;
                case ActivityType.ActionLearning:
                    definition = new ActionLearningDefinition();
                    break;
                case ActivityType.FictionEngine:
                    definition = new FictionEngineDefinition();
                    break;
                case ActivityType.ThemeMachine:
                    definition = new ThemeMachineDefinition();
                    break;
                default:
                    throw new System.NotSupportedException();
            }

            if (definition != null)
            {
                definition.Key = obj.GetUtfString(KeyFieldName);
                definition.IndexInChapter = obj.GetInt(IndexFieldName);
                definition.PreReqKey = obj.GetUtfString(PreReqFieldName);
                string details = obj.GetUtfString(DetailsFieldName);
                // An empty or missing details string leaves the description, rewards and subclass
                // fields unset.
                if (!string.IsNullOrEmpty(details))
                {
                    // The string is parsed back into a node tree, and the override for the created
                    // subclass reads it.
                    definition.FillWithDetailsNode(Xml.XMLNodeHandler.convert(details));
                }
            }

            return definition;
        }

        /// <summary>
        /// Maps each type to its code, for example ThemeMachine to "TM". StringToActivityType is
        /// the inverse, and both throw on anything not listed.
        /// </summary>
        private static string ActivityTypeToString(ActivityType activity)
        {
            switch (activity)
            {
                case ActivityType.ComparisonEngine:
                    return ActivityTypeName_ComparisonEngine;
                case ActivityType.Workbook:
                    return ActivityTypeName_Workbook;
                case ActivityType.ActionLearning:
                    return ActivityTypeName_ActionLearning;
                case ActivityType.FictionEngine:
                    return ActivityTypeName_FactOrFiction;
                case ActivityType.ThemeMachine:
                    return ActivityTypeName_ThemeMachine;
                default:
                    throw new System.NotSupportedException();
            }
        }

        private static ActivityType StringToActivityType(string activity)
        {
            switch (activity)
            {
                case ActivityTypeName_ComparisonEngine:
                    return ActivityType.ComparisonEngine;
                case ActivityTypeName_Workbook:
                    return ActivityType.Workbook;
                case ActivityTypeName_ActionLearning:
                    return ActivityType.ActionLearning;
                case ActivityTypeName_FactOrFiction:
                    return ActivityType.FictionEngine;
                case ActivityTypeName_ThemeMachine:
                    return ActivityType.ThemeMachine;
                default:
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Text labels for the UI; like the converters, an unlisted type throws.
        /// </summary>
        public static string ActivityTypeToDisplayableString(ActivityType type)
        {
            switch (type)
            {
                case ActivityType.ComparisonEngine:
                    return "Comparison Engine";
                case ActivityType.Workbook:
                    return "Academy Workbook";
                case ActivityType.ActionLearning:
                    return "Action Your Learnings";
                case ActivityType.FictionEngine:
                    return "Fact or Fiction Engine";
                case ActivityType.ThemeMachine:
                    return "Mean Machine";
                default:
                    throw new System.NotSupportedException();
            }
        }
    }
}
