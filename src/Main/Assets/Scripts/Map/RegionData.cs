/*
 * Holds one region's flags, read from an XML node's attributes. They are stored as "T" or "F"
 * strings and exposed as bools, which Region.Populate uses. Only "T", in any case, counts as true,
 * so any other attribute value reads as false.
 */
using UnityEngine;

namespace Map
{
    public class RegionData
    {
        public string RegionKey = "Region_Key";
        private string _isKnown = "T";
        private string _isTravelable = "F";
        private string _engineVisible = "F";
        private string _hasAetherSwirling = "F";
        public bool isKnown { get { return convertState(_isKnown); } set { _isKnown = convertState(value); } }
        public bool isExplorable { get { return convertState(_isTravelable); } set { _isTravelable = convertState(value); } }
        public bool engineVisible { get { return convertState(_engineVisible); } set { _engineVisible = convertState(value); } }
        public bool hasAetherSwirling { get { return convertState(_hasAetherSwirling); } set { _hasAetherSwirling = convertState(value); } }

        public void Populate(XMLNode node)
        {
            RegionKey = node.GetAttribute("regionKey");
            // Each attribute is parsed to a bool, and the setter stores it back, so "t" is kept as
            // "T".
            isKnown = convertState(node.GetAttribute("isKnown"));
            engineVisible = convertState(node.GetAttribute("engineVisible"));
            isExplorable = convertState(node.GetAttribute("isTravelable"));
            hasAetherSwirling = convertState(node.GetAttribute("hasAetherSwirling"));

            Debug.Log("Assigning region details   " + RegionKey + isKnown + isExplorable + hasAetherSwirling);


        }

        private bool convertState(string key)
        {
            // Case-insensitive: "t" and "T" are true; "F", "yes" or "1" are false.
            if (key.ToUpper() == "T") return true;
            else return false;
        }

        public string convertState(bool state)
        {
            if(state) return "T";
            else return "F";
        }
    }
}
