/*
 * Holds one camera-shake entry of a visual timeline, made of a time plus three shake tuning
 * values, and converts it to and from an XML element named "shk". Its attributes n, t, s, a and d
 * carry the name, time, shake, shakeAmount and decreaseFactor. ToXml writes every attribute that
 * FromXml reads, so an event survives a save and load.
 */
using BitStream;
using System.Collections.Generic;
using Bundles;
using UnityEngine;

namespace Battle
{
	[System.Serializable]
	public class CameraShakeEvent : IVisualEvent
	{
		public const string NodeName = "shk";
		[SerializeField] private float time;
		[SerializeField] private string friendlyName = "CameraShake";
		public float shake;
		public float shakeAmount;
		public float decreaseFactor;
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

		public string ShortName => "SHK";

		/// <summary>
		/// Returns null when the element is not named "shk". Otherwise the name comes from "n",
		/// replacing the "CameraShake" default.
		/// </summary>
		public static CameraShakeEvent FromXml(XMLNode node)
		{
			if (node.ElementName != NodeName)
			{
				return null;
			}

			CameraShakeEvent ee = new CameraShakeEvent();
			ee.FriendlyName = node.GetAttribute("n");
			node.TryGetAttributeValue("t", out ee.time);
			node.TryGetAttributeValue("s", out ee.shake);
			node.TryGetAttributeValue("a", out ee.shakeAmount);
			node.TryGetAttributeValue("d", out ee.decreaseFactor);
			
			return ee;
		}

		public XMLNode ToXml()
		{
			XMLNode node = new XMLNode(NodeName);
			node.SetAttribute("n", FriendlyName);
			node.SetAttribute("t", Time.ToString());
			node.SetAttribute("s", shake.ToString());
			node.SetAttribute("a", shakeAmount.ToString());
			node.SetAttribute("d", decreaseFactor.ToString());

			return node;
		}

		/// <summary>
		/// A new empty list on each read, because a shake event loads nothing from bundles.
		/// </summary>
		public List<BundleKey> ReferencedBundles => new List<BundleKey>();
	}
}
