/*
 * Marks a bare impact moment on a visual timeline: just a name and a time, saved as an "imp"
 * element with "n" and "t" attributes. It loads no bundles and reports null, not an empty list,
 * for ReferencedBundles.
 */
using System;
using System.Collections.Generic;
using BitStream;
using UI;
using UnityEngine;

namespace Battle
{
	[System.Serializable]
	public class ImpactEvent : IVisualEvent
	{
		public const string NodeName = "imp";
		[SerializeField] private float time;
		[SerializeField] private string friendlyName = "Unnamed";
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

		public string ShortName => "IMP";

		public List<Bundles.BundleKey> ReferencedBundles => null;

		public static ImpactEvent FromXml(XMLNode node)
		{
			// Unlike the other event readers, this one also accepts a null node and returns null
			// for it.
			if (node == null || node.ElementName != NodeName)
			{
				return null;
			}
			
			ImpactEvent impactEvent = new ImpactEvent();
			impactEvent.FriendlyName = node.GetAttribute("n");
			node.TryGetAttributeValue("t", out impactEvent.time);
			return impactEvent;
		}

		public XMLNode ToXml()
		{
			XMLNode node = new XMLNode(NodeName);
			node.SetAttribute("n", FriendlyName);
			node.SetAttribute("t", Time.ToString());
			return node;
		}
	}
}
