/*
 * Marks a footstep moment on a visual timeline, together with the point a sound is spawned from.
 * It is stored as an "fst" element with name and time attributes and one "ssp" child written by
 * EffectPoint. FromXml returns null for any other element name.
 */
using BitStream;
using System.Collections.Generic;
using Bundles;
using UnityEngine;

namespace Battle
{
	[System.Serializable]
	public class FootstepEvent : IVisualEvent
	{
		public const string NodeName = "fst";
		[SerializeField] private float time;
		[SerializeField] private string friendlyName = "FootStep";

		public EffectPoint spawnSoundPoint;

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

		public string ShortName => "FST";

		public static FootstepEvent FromXml(XMLNode node)
		{
			if (node.ElementName != NodeName)
			{
				return null;
			}

			FootstepEvent ee = new FootstepEvent();
			ee.FriendlyName = node.GetAttribute("n");
			node.TryGetAttributeValue("t", out ee.time);

			// When no "ssp" child is found and null comes back, EffectPoint.FromXml yields a
			// default-valued point instead of failing.
			ee.spawnSoundPoint = EffectPoint.FromXml(node.GetFirstNodeOfType("ssp"));

			return ee;
		}

		public XMLNode ToXml()
		{
			XMLNode node = new XMLNode(NodeName);
			node.SetAttribute("n", FriendlyName);
			node.SetAttribute("t", Time.ToString());
			node.AddNode(spawnSoundPoint.ToXML("ssp"));

			return node;
		}

		public List<BundleKey> ReferencedBundles => new List<BundleKey>();
	}
}
