/*
 * Describes a workbook activity with a fixed Workbook type and no tool. It adds a URL, carried as
 * a "url" text node in the details XML after the description and rewards that the base class
 * writes and reads.
 */
using Sfs2X.Entities.Data;

namespace ResistanceAcademy
{
    public class WorkbookDefinition : ActivityDefinition
    {
        private const string UrlXmlNodeName = "url";

        public string Url { get; set; }

        public override ActivityType ActivityType
        {
            get
            {
                return ActivityType.Workbook;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.None;
            }
        }

        protected override void AddToDetailsNode(XMLNode node)
        {
            // The base content goes first. The base also returns on null, so this check only
            // guards the URL step.
            base.AddToDetailsNode(node);
            if (node == null) return;
            node.AddTextNode(UrlXmlNodeName, Url);
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
            base.FillWithDetailsNode(node);
            if (node == null) return;
            Url = node.GetTextNode(UrlXmlNodeName);
        }
    }
}
