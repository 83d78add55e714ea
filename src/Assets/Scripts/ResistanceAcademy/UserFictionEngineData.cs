/*
 * Fiction engine user data with empty hooks, so nothing is written to or read from the details
 * node.
 */
namespace ResistanceAcademy
{
    public class UserFictionEngineData : UserActivityData
    {
        protected override void AddToDetailsNode(XMLNode node)
        {
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
        }
    }
}
