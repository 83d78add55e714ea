/*
 * Holds one description line of a quest task. It is written as a desc element with a text child
 * and done and active attributes, and read back by FromXml.
 */
namespace QuestSystem
{
    public class QuestTaskDescription
    {
        public const string NodeName = "desc";


        public readonly string Text;
        public readonly bool IsComplete;
        public readonly bool IsActiveTask;


        public QuestTaskDescription(string text, bool isComplete, bool isActiveTask)
        {
            Text = text;
            IsComplete = isComplete;
            IsActiveTask = isActiveTask;
        }

        public XMLNode ToXml()
        {
            XMLNode xml = new XMLNode(NodeName);

            xml.AddTextNode("text", Text);
            xml.SetAttribute("done", IsComplete.ToString());
            xml.SetAttribute("active", IsActiveTask.ToString());
            return xml;
        }

        public static QuestTaskDescription FromXml(XMLNode n)
        {
            // Null, or an element with a different name, gives null, which QuestTask.FromXML
            // skips.
            if (n == null || n.ElementName != NodeName)
                return null;


            return new QuestTaskDescription(n.GetTextNode("text"), n.GetBoolean("done"), n.GetBoolean("active"));
        }
    }
}
