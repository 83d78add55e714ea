/*
 * Defines the action learning activity, which reports the ActionLearning activity type and pairs
 * no tool with it.
 */
namespace ResistanceAcademy
{
    public class ActionLearningDefinition : ActivityDefinition
    {
        public override ActivityType ActivityType
        {
            get
            {
                return ActivityType.ActionLearning;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.None;
            }
        }
    }
}
