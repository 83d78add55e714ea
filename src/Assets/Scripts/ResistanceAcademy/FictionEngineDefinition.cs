/*
 * Describes a fiction engine activity, which uses the PostmansJournal tool. Writing adds the
 * fiction data's XML before the base class's entries, and reading rebuilds the data from the same
 * node.
 */
namespace ResistanceAcademy
{
    public class FictionEngineDefinition : ActivityDefinition
    {
        public FictionEngineData fictionData;

        public override ActivityType ActivityType
        {
            get
            {
                return ActivityType.FictionEngine;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.PostmansJournal;
            }
        }

        protected override void AddToDetailsNode(XMLNode node)
        {
            // fictionData must be set before writing, since ToXML is called without a check.
            node.AddNode(fictionData.ToXML());

            base.AddToDetailsNode(node);
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
            // Every read creates a new FictionEngineData, so the previous data is replaced.
            fictionData = new FictionEngineData();
            fictionData.FromXML(node);

            base.FillWithDetailsNode(node);
        }
    }
}
