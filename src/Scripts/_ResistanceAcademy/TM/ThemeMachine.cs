/*
 * Holds a theme machine question set, a start question plus a list of further questions, and
 * converts it to and from XML. ToXML writes a Data node containing the start question as a start
 * element, followed by one qstn element per question. FromXML reads the Data node found under the
 * given node in that same shape.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ResistanceAcademy
{
    [Serializable]
    public class ThemeMachine
    {
        [SerializeField] public ThemeMachineQuestion startQuestion;
        [SerializeField] public List<ThemeMachineQuestion> questions = new List<ThemeMachineQuestion>();
    
        public XMLNode ToXML()
        {
            //Create a new node for the data
            XMLNode DataNode = new XMLNode("Data");

            //Save the start
            DataNode.AddNode(startQuestion.ToXML(true));

            //Add all the questions
            foreach (ThemeMachineQuestion item in questions)
            {
                DataNode.AddNode(item.ToXML());
            }

            return DataNode;
        }

        public void FromXML(XMLNode node)
        {
            //Get the data node
            XMLNode dataNode = node.GetFirstNodeOfType("Data");

            //Load Start
            startQuestion = new ThemeMachineQuestion();
            // A new start question is built on each load, but parsed qstn entries are appended to
            // whatever the questions list already holds.
            startQuestion.FromXML(dataNode.GetFirstNodeOfType("start"));

            //Load Questions
            IEnumerable<XMLNode> questionNodes = dataNode.GetNodesOfType("qstn");
            foreach (XMLNode qNode in questionNodes)
            {
                ThemeMachineQuestion question = new ThemeMachineQuestion();
                question.FromXML(qNode);
                questions.Add(question);
            }
        }
         
    }
}
