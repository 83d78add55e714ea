/*
 * Describes one theme machine question: its text, type, next question id, choices, and an optional
 * RP, Aether or item reward. It is saved as attributes of a start or qstn element, with one choice
 * child per choice. Apostrophes are written as "^^" and restored on load, so text that already
 * contains "^^" comes back as apostrophes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ResistanceAcademy
{
    [Serializable]
    public class ThemeMachineQuestion
    {
        public int id;
        public string text = "";
        public QuestionType questionType;
        public int nextQuestionId = -1; 
        [SerializeField] public List<ThemeMachineChoice> choices = new List<ThemeMachineChoice>();
        public RewardType rewardType;
        /// <summary>
        /// Amount used by the RP and Aether reward types.
        /// </summary>
        public int rewardRpOrAetherAmount;
        public string rewardItemKey = "";

        /// <summary>
        /// Saved in XML as its integer value, so reordering members changes what stored data means.
        /// </summary>
        public enum RewardType
        {
            None,
            RP,
            Aether,
            Item
        }

        /// <summary>
        /// Also saved as an integer, so member order must stay fixed.
        /// </summary>
        public enum QuestionType
        {
            Normal,
            Feedback,
            DeadEnd,
            MachineEnd
        }
        

        public XMLNode ToXML(bool isStart = false)
        {
            //Create a new node for the data
            XMLNode questionNode = new XMLNode(isStart ? "start" : "qstn");

            //Save the id
            questionNode.SetAttribute("id", id.ToString());
            //Save the text
            questionNode.SetAttribute("text", text.Replace("'", "^^"));
            //Save the type of question
            questionNode.SetAttribute("qType", ((int)questionType).ToString());
            //Save the ID for the callback
            questionNode.SetAttribute("next", nextQuestionId.ToString());
            //Save the reward
            questionNode.SetAttribute("rType", ((int)rewardType).ToString());
            questionNode.SetAttribute("rAmount", rewardRpOrAetherAmount.ToString());
            questionNode.SetAttribute("rItem", rewardItemKey);

            foreach (ThemeMachineChoice c in choices)
            {
                questionNode.AddNode(c.ToXML());
            }

            return questionNode;
        }

        /// <summary>
        /// Missing numeric attributes fall back to defaults: id and next to -1, question type and
        /// reward type to 0 (Normal and None), and amount to 0. Parsed choices are appended to the
        /// existing list.
        /// </summary>
        public void FromXML(XMLNode node)
        {
            //Load the id
            id = node.GetInteger("id") ?? -1;
            //Load the text
            text = node.GetAttribute("text").Replace("^^", "'");
            //Load the type of question
            questionType = (QuestionType)(node.GetInteger("qType") ?? 0);
            //Load the ID for the callback
            nextQuestionId = node.GetInteger("next") ?? -1;
            //Load the reward
            rewardType = (RewardType)(node.GetInteger("rType") ?? 0);
            rewardRpOrAetherAmount = node.GetInteger("rAmount") ?? 0;
            rewardItemKey = node.GetAttribute("rItem");

            IEnumerable<XMLNode> choiceNodes = node.GetNodesOfType("choice");
            foreach (XMLNode cNode in choiceNodes)
            {
                ThemeMachineChoice choice = new ThemeMachineChoice();
                choice.FromXML(cNode);
                choices.Add(choice);
            }
        }
    }
}
