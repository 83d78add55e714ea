namespace ResistanceAcademy
{
    /// <summary>
    /// Action learning keeps no user state, so nothing is written or read.
    /// </summary>
    public class UserActionLearningData : UserActivityData
    {
        protected override void AddToDetailsNode(XMLNode node)
        {
            // no user data in action learning section
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
            // no user data in action learning section
        }
    }
}
