/*
 * Holds a scheduled time and converts it to and from an XML node named "rtTrigger" whose "time"
 * attribute is written in the server time format.
 */
using System;

namespace InteractionSystem
{
    public class RealtimeTriggerUserData
    {
        public const string NodeName = "rtTrigger";

        private const string ScheduledTimeAttributeName = "time";

        public DateTime ScheduledTime { get; set; }

        public RealtimeTriggerUserData(DateTime scheduledTime)
        {
            ScheduledTime = scheduledTime;
        }

        public XMLNode ToUserXML()
        {
            XMLNode xml = new XMLNode(NodeName);
            xml.SetAttribute(ScheduledTimeAttributeName, Utils.TimeToServerFormat(ScheduledTime));
            return xml;
        }

        public static RealtimeTriggerUserData FromUserXML(XMLNode node)
        {
            // A null node gives null, not an object.
            if (node == null)
                return null;

            DateTime scheduledTime;
            // The lookup result is not checked, so a node without the attribute still yields an
            // object, holding whatever value the call left in scheduledTime.
            node.TryGetAttributeValue<DateTime>(ScheduledTimeAttributeName, out scheduledTime);

            return new RealtimeTriggerUserData(scheduledTime);
        }
    }
}
