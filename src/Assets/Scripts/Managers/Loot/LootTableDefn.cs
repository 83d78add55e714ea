/*
 * Editable definition of a loot table, with a key, a name and weighted item entries, which it can
 * write out as a "details" XML node.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LootTableDefn
{
	public string key;
	public string name;
	
	public struct Loot
	{
		/// <summary>
		/// Each entry's flags are only stored and written out here; no rule in this class acts on
		/// them.
		/// </summary>
		public string itemId;
		public int itemQuantity;
		public int itemWeight;
		//Cannot appear in consecutive loot tables
		public bool isRare;
		//can only appear one time only
		public bool isOneTime;
		//Always given by the looting ruleset
		public bool isGuaranteed;
	}
	
	public List<Loot> lootData = new List<Loot>();
	
	
	
	/// <summary>
	/// Writes one "loot" child per entry, in list order. The int and bool values are written with
	/// ToString, so flags appear as "True" or "False".
	/// </summary>
	public XMLNode ToDetailsXML()
	{
		XMLNode xml = new XMLNode("details");
		bool isSaveRare = false;
		for (int i = 0; i < lootData.Count; i++)
		{
			XMLNode lootNode = new XMLNode("loot");
			lootNode.SetAttribute("item", lootData[i].itemId);
			lootNode.SetAttribute("quant", lootData[i].itemQuantity.ToString());
			lootNode.SetAttribute("weight", lootData[i].itemWeight.ToString());
			lootNode.SetAttribute("rare", lootData[i].isRare.ToString());
			lootNode.SetAttribute("oneTime", lootData[i].isOneTime.ToString());
			lootNode.SetAttribute("isGuaranteed", lootData[i].isGuaranteed.ToString());
			
			xml.AddNode(lootNode);
			
			if (lootData[i].isRare)
			{
				isSaveRare = true;
			}
		}
		
		// userSaved is "True" if at least one entry is rare. An empty table gives a details node
		// with no children and "False".
		xml.SetAttribute("userSaved", isSaveRare.ToString());
		return xml;
	}
}
