/*
 * Describes a theme machine activity, which uses the CallToAction tool. Writing adds the theme
 * data's XML before the base class's entries, and reading rebuilds it from the same node.
 */
namespace ResistanceAcademy
{
    public class ThemeMachineDefinition : ActivityDefinition
    {
        public ThemeMachine themeData;

        public override ActivityType ActivityType
        {
            get
            {
                return ActivityType.ThemeMachine;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.CallToAction;
            }
        }

        protected override void AddToDetailsNode(XMLNode node)
        {
            // themeData must be set before writing, since ToXML is called without a check.
            node.AddNode(themeData.ToXML());

            base.AddToDetailsNode(node);
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
            // Each read builds a new ThemeMachine, so earlier theme data is replaced.
            themeData = new ThemeMachine();
            themeData.FromXML(node);

            base.FillWithDetailsNode(node);
        }
    }
}
