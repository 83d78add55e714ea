/*
 * Converts a list of epochs to and from XMLNode trees. Each epoch holds one answer set made of
 * left and right choice lists plus a left and right reference setting. Writing nests Data > epoch
 * > AnswerSets > LHSNodes/RHSNodes, and each side holds its bible node followed by its choice
 * nodes. Reading walks the same tag and attribute names, so a name changed in a ToXML must also
 * change in the matching FromXML. Apostrophes in titles and choice content become "^^" on write
 * and are restored on read.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class ComparisonEngine
{
    public List<Epoch> epochs = new List<Epoch>();
    #region XML
    public XMLNode ToXML()
    {
        XMLNode rootNode = new XMLNode("Data");
        foreach (Epoch epoch in epochs)
        {
            rootNode.AddNode(epoch.ToXML());
        }
        return rootNode;
    }

    /// <summary>
    /// Finds the Data node through GetFirstNodeOfType on the given node and builds one Epoch per
    /// epoch child. The new epochs are appended to the current list without clearing it, so loading
    /// into a filled engine keeps the old epochs ahead of the new ones.
    /// </summary>
    public void FromXML(XMLNode node)
    {
        XMLNode dataNode = node.GetFirstNodeOfType("Data");
        List<XMLNode> epochNodes = dataNode.GetNodesOfType("epoch");
        foreach (XMLNode epochNode in epochNodes)
        {
            Epoch epoch = new Epoch();
            epoch.FromXML(epochNode);
            this.epochs.Add(epoch);
        }
    }
    #endregion
    #region sub-classes
    [System.Serializable]
    public class Epoch
    {
        public int id;
        public string title = "";

        [SerializeField]
        public AnswerSet answerSet = new AnswerSet();
        #region XML
        /// <summary>
        /// The isStart argument is not read. A title such as it's is stored as it^^s in the title
        /// attribute.
        /// </summary>
        public XMLNode ToXML(bool isStart = false)
        {
            XMLNode node = new XMLNode("epoch");
            node.SetAttribute("id", id.ToString());
            node.SetAttribute("title", title.Replace("'", "^^"));
            node.AddNode(answerSet.ToXML());
            
            return node;
        }
        public void FromXML(XMLNode node)
        {
            // GetInteger yields a nullable int, so a missing or unreadable id becomes -1.
            this.id = node.GetInteger("id") ?? -1;
            this.title = node.GetAttribute("title").Replace("^^", "'");
            
            // Each AnswerSets child replaces the field in turn, so the last one is kept. With
            // none, the answer set built by the field initializer stays.
            List<XMLNode> answerSetNodes = node.GetNodesOfType("AnswerSets");
            foreach (XMLNode answerSetNode in answerSetNodes)
            {
                AnswerSet answerSet = new AnswerSet();
                answerSet.FromXML(answerSetNode);
                this.answerSet = answerSet;
            }
            
        }

        #endregion
    }

    [System.Serializable]
    public class AnswerSet
    {
        public List<AnswerSetNode> lhsNodes = new List<AnswerSetNode>();
        public List<AnswerSetNode> rhsNodes = new List<AnswerSetNode>();

        public bool lhsBibleActive = false;
        public bool rhsBibleActive = false;
        
        public string lhsBibleBookLink = "";
        public string lhsBibleVerseLink = "";
        public string lhsBibleChapterLink = "";

        public string rhsBibleBookLink = "";
        public string rhsBibleVerseLink = "";
        public string rhsBibleChapterLink = "";

        public Texture2D lhsImage;
        public Texture2D rhsImage;

        private string lhsImageKey
        {
            get
            {
                return "";
            }
        }

        private string rhsImageKey
        {
            get
            {
                return "";
            }
        }

        #region XML
        /// <summary>
        /// Both sides are written the same way: the side node gets an image attribute, then its
        /// bible node, then one choice node per list entry in list order. The active flag is
        /// written through bool.ToString().
        /// </summary>
        public XMLNode ToXML()
        {
            XMLNode node = new XMLNode("AnswerSets");
           
            XMLNode lhsNode = new XMLNode("LHSNodes");
            XMLNode rhsNode = new XMLNode("RHSNodes");
            lhsNode.SetAttribute("image", this.lhsImageKey);
           
            rhsNode.SetAttribute("image", this.rhsImageKey);
          
            XMLNode lhsBibleNode = new XMLNode("lhsBible");
            lhsBibleNode.SetAttribute("active", this.lhsBibleActive.ToString());
            lhsBibleNode.SetAttribute("book", this.lhsBibleBookLink);
            lhsBibleNode.SetAttribute("verse", this.lhsBibleVerseLink);
            lhsBibleNode.SetAttribute("chapter", this.lhsBibleChapterLink);

            XMLNode rhsBibleNode = new XMLNode("rhsBible");
            rhsBibleNode.SetAttribute("active", this.rhsBibleActive.ToString());
            rhsBibleNode.SetAttribute("book", this.rhsBibleBookLink);
            rhsBibleNode.SetAttribute("verse", this.rhsBibleVerseLink);
            rhsBibleNode.SetAttribute("chapter", this.rhsBibleChapterLink);
            lhsNode.AddNode(lhsBibleNode);
            rhsNode.AddNode(rhsBibleNode);
            for (int i = 0; i < lhsNodes.Count; i++)
            {
                lhsNode.AddNode(lhsNodes[i].ToXML());
            }
            for (int i = 0; i < rhsNodes.Count; i++)
            {
                rhsNode.AddNode(rhsNodes[i].ToXML());
            }
           
            node.AddNode(lhsNode);
            node.AddNode(rhsNode);
            return node;
        }

        /// <summary>
        /// Expects the AnswerSets node itself and the layout that ToXML writes, where the bible
        /// nodes sit inside LHSNodes and RHSNodes rather than beside them. A missing active
        /// attribute reads as false. Choices are appended to the current lists rather than
        /// replacing them.
        /// </summary>
        public void FromXML(XMLNode node)
        {
            XMLNode answerSetNode = node;
            XMLNode lhsNode = answerSetNode.GetFirstNodeOfType("LHSNodes");
            XMLNode rhsNode = answerSetNode.GetFirstNodeOfType("RHSNodes");

            
            XMLNode lhsBibleNode = lhsNode.GetFirstNodeOfType("lhsBible");
            XMLNode rhsBibleNode = rhsNode.GetFirstNodeOfType("rhsBible");

            this.lhsBibleActive = lhsBibleNode.GetBoolean("active", false);
            this.lhsBibleBookLink = lhsBibleNode.GetAttribute("book");
            this.lhsBibleChapterLink = lhsBibleNode.GetAttribute("chapter");
            this.lhsBibleVerseLink = lhsBibleNode.GetAttribute("verse");

            this.rhsBibleActive = rhsBibleNode.GetBoolean("active", false);
            this.rhsBibleBookLink = rhsBibleNode.GetAttribute("book");
            this.rhsBibleChapterLink = rhsBibleNode.GetAttribute("chapter");
            this.rhsBibleVerseLink = rhsBibleNode.GetAttribute("verse");


            // Only choice children become list entries, so the bible node that shares the side
            // node is passed over by its tag.
            List<XMLNode> lhsNodes = lhsNode.GetNodesOfType("choice");
            foreach(XMLNode n in lhsNodes)
            {
                AnswerSetNode node1 = new AnswerSetNode();
                node1.FromXML(n);
                this.lhsNodes.Add(node1);
            }
            List<XMLNode> rhsNodes = rhsNode.GetNodesOfType("choice");
            foreach (XMLNode n in rhsNodes)
            {
                AnswerSetNode node1 = new AnswerSetNode();
                node1.FromXML(n);
                this.rhsNodes.Add(node1);
            }
        }
        #endregion
    }

    [System.Serializable]
    public class AnswerSetNode
    {
        public string content = "";
        public bool interactable = true;

        #region XML
        public XMLNode ToXML()
        {
            XMLNode node = new XMLNode("choice");
            // Apostrophes in content are stored as ^^ and restored by FromXML.
            node.SetAttribute("content", this.content.Replace("'", "^^"));
            node.SetAttribute("interactable", this.interactable.ToString());
            return node;
        }

        public void FromXML(XMLNode node)
        {
            this.content = node.GetAttribute("content").Replace("^^", "'");
            // A choice with no interactable attribute stays interactable, which matches the field
            // default.
            this.interactable = node.GetBoolean("interactable", true);
        }

        #endregion
    }
    #endregion
}
