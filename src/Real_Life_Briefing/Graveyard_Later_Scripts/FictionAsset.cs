/*
 * Holds two string lists, facts and fictions, inside an asset and converts them to and from an
 * XMLNode tree. ToXML puts all nodes under a "Data" root, with one "Fact" node per fact (V "1")
 * followed by one "Fiction" node per fiction (V "0"). FromXML reads both kinds back from a "Data"
 * node and appends them to the lists, keeping the order in which the nodes appear.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class FictionAsset : ScriptableObject {
    public FictionEngineData fictionEngineData;
}

[System.Serializable]
public class FictionEngineData
{
    /// <summary>
    /// The 6 is only the starting capacity; both lists start empty.
    /// </summary>
    public List<string> Facts= new List<string>(6);
   

    public List<string> Fictions=new List<string>(6);
    

    /// <summary>
    /// Each new entry is numbered by the list's current count. On empty lists one call gives "New
    /// fact 0" through "New fact 5"; a second call continues from 6 and does not replace anything.
    /// </summary>
    public void Initiate() {
        for (int i=0;i < 6; i++) {
            string f = "New fact " + Facts.Count;
            Facts.Add(f);

            string z = "New fiction " + Fictions.Count;
            Fictions.Add(z);
        }


    }

    public XMLNode ToXML()
    {
        XMLNode root = new XMLNode("Data");
        foreach (string fact in Facts)
        {

            XMLNode fnode = new XMLNode("Fact");
            fnode.SetAttribute("S", fact.ToString());
            fnode.SetAttribute("V", "1");
            root.AddNode(fnode);

        }

        foreach (string fiction in Fictions)
        {
            XMLNode fnode = new XMLNode("Fiction");
            fnode.SetAttribute("S", fiction.ToString());
            fnode.SetAttribute("V", "0");
            root.AddNode(fnode);

        }

        return root;
    }



    // assumes data was not initiated. 
    public void FromXML(XMLNode node)
    {

        XMLNode data = node.GetFirstNodeOfType("Data");
        List<XMLNode> FactNodes = data.GetNodesOfType("Fact");
        List<XMLNode> FictionNodes = data.GetNodesOfType("Fiction");


        foreach (XMLNode fnode in FactNodes)
        {
            var s = fnode.GetAttribute("S");
            var v = (fnode.GetAttribute("V").Trim() != "0");

            // Entries are appended, not replaced, so loaded values follow any existing ones and
            // loading twice doubles the list.
            Facts.Add(s);

        }


        foreach (XMLNode fnode in FictionNodes)
        {
            var s = fnode.GetAttribute("S");
            var v = (fnode.GetAttribute("V").Trim() != "0");

            Fictions.Add(s);

        }


    }



}
