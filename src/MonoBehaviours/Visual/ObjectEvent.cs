/*
 * Records a list of true/false equipment values at one moment of a visual timeline and stores them
 * as an "obj" element. The values go in a "vln" child that holds one "vn" element per entry, in
 * list order, so each index keeps its meaning across a save and load.
 */
using BitStream;
using System.Collections.Generic;
using Bundles;
using UI;
using UnityEngine;

namespace Battle
{
	[System.Serializable]
	public class ObjectEvent : IVisualEvent
	{
		public const string NodeName = "obj";
		[SerializeField] private float time;
		[SerializeField] private string friendlyName = "Unnamed";
		public List<bool> equipmentValues = new List<bool>();
		public string FriendlyName
		{
			get => friendlyName;
			set => friendlyName = value;
		}

		public float Time
		{
			get => time;
			set => time = value;
		}

		public string ShortName => "OBJ";

		public static ObjectEvent FromXml(XMLNode node)
		{
			if (node.ElementName != NodeName)
			{
				return null;
			}

			ObjectEvent oe = new ObjectEvent();
			oe.FriendlyName = node.GetAttribute("n");
			node.TryGetAttributeValue("t", out oe.time);

			XMLNode equipNode = node.GetFirstNodeOfType("vln");
			List<XMLNode> vnNodes = equipNode.GetNodesOfType("vn");

			oe.equipmentValues = new List<bool>();
			
			// Each "vn" child is read in turn. Its "b" attribute is parsed as a bool and appended,
			// so the rebuilt list keeps the saved order and length.
			foreach (XMLNode vnNode in vnNodes)
			{
				bool b;
				vnNode.TryGetAttributeValue("b", out b);
				oe.equipmentValues.Add(b);
			}

			node.AddNode(equipNode);

			return oe;
		}

		public XMLNode ToXml()
		{
			XMLNode node = new XMLNode(NodeName);
			node.SetAttribute("n", FriendlyName);
			node.SetAttribute("t", Time.ToString());

			XMLNode vlNode = new XMLNode("vln");
			
			foreach (bool value in equipmentValues)
			{
				XMLNode vnNode = new XMLNode("vn");
				// bool.ToString gives "True" or "False". For example, [true, false] becomes two vn
				// children with b="True" and b="False".
				vnNode.SetAttribute("b", value.ToString());
				vlNode.AddNode(vnNode);
			}
			
			node.AddNode(vlNode);

			return node;
		}

		public List<BundleKey> ReferencedBundles => new List<BundleKey>{ };
	}
}
