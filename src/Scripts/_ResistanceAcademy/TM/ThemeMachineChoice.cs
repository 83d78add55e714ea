using UnityEngine;
using System;

namespace ResistanceAcademy
{
    [Serializable]
    public class ThemeMachineChoice
    {
        public string text = "";
        public int nextQuestionId = -1;

        /// <summary>
        /// Apostrophes are written as "^^" and restored on load, so don't becomes don^^t. Text that
        /// already contains "^^" reads back with apostrophes.
        /// </summary>
        public XMLNode ToXML()
        {
            //Create a new node for the data
            XMLNode choiceNode = new XMLNode("choice");

            //Save the text
            choiceNode.SetAttribute("text", text.Replace("'", "^^"));
            //Save the ID for the callback
            choiceNode.SetAttribute("next", nextQuestionId.ToString());

            return choiceNode;
        }

        /// <summary>
        /// A missing next attribute loads as -1, the same as the default.
        /// </summary>
        public void FromXML(XMLNode node)
        {
            //Load the text
            text = node.GetAttribute("text").Replace("^^", "'");
            //Load the ID for the callback
            nextQuestionId = node.GetInteger("next") ?? -1;
        }
    }
}
