/*
 * Describes a comparison engine activity, which uses the BibleReader tool. Writing adds the
 * comparison data's XML, the raw engine XML under "cex" and the chapter list under "bcx" before
 * the base class's entries; reading rebuilds all three from the same node.
 */
namespace ResistanceAcademy
{
    using UnityEngine;

    public class ComparisonEngineDefinition : ActivityDefinition
    {
        public ComparisonEngine comparisonData;

        /// <summary>
        /// Raw XML that ConveyorBeltController parses for its "nodeDetails" elements to build the
        /// answer nodes.
        /// </summary>
        public string ComparisonEngineXml { get; set; }

        public override ActivityType ActivityType
        {
            get
            {
                return ActivityType.ComparisonEngine;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.BibleReader;
            }
        }

        /// <summary>
        /// Comma-separated chapter numbers, such as "1,5,12", that the panel's OpenBible turns into
        /// an int array.
        /// </summary>
        public string BibleChapters
        {
            get; set;
        }

        private const string ComparisonEngineXmlNodeName = "cex";
        private const string BibleChaptersXmlNodeName = "bcx";

        protected override void AddToDetailsNode(XMLNode node)
        {
            // comparisonData must be set before writing, since its ToXML is called without a
            // check.
            node.AddNode(comparisonData.ToXML());
            node.AddTextNode(ComparisonEngineXmlNodeName, ComparisonEngineXml);
            node.AddTextNode(BibleChaptersXmlNodeName, BibleChapters);
            base.AddToDetailsNode(node);
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
            // A fresh ComparisonEngine is created on every read, so earlier comparison data is
            // replaced rather than merged.
            comparisonData = new ComparisonEngine();
            comparisonData.FromXML(node);
            ComparisonEngineXml = node.GetTextNode(ComparisonEngineXmlNodeName);
            BibleChapters = node.GetTextNode(BibleChaptersXmlNodeName);
            base.FillWithDetailsNode(node);
        }
    }
}
