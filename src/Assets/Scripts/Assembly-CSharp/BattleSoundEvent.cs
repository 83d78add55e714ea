/*
 * Describes a timed sound cue for battle visuals: a friendly name, a time, an optional sound
 * bundle key and a spawn point, stored as an "sfx" XML node. FromXml reads the n, t and bk
 * attributes and the ssp child, and ToXml writes the same names back, so the two round-trip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
	[Serializable]
	public class SoundEvent : IVisualEvent
	{
		//xml node name
		public const string NodeName = "sfx";
		[SerializeField]
		private string friendlyName = "Unnamed";
		[SerializeField]
		private float time;
		public Bundles.BundleKey soundBundleKey;
		public EffectPoint spawnSoundPoint;

		public string FriendlyName
		{
			get { return friendlyName; }
			set { friendlyName = value; }
		}

		//time
		public float Time
		{
			get { return time; }
			set { time = value; }
		}

		public string ShortName
		{
			get { return "SFX"; }
		}

		//All the referenced prefabs, this is to allow fetching
		//before starting the battle
		public List<Bundles.BundleKey> ReferencedBundles
		{
			get
			{
				// Returns null rather than an empty list when no bundle key is set, so callers
				// collecting bundles to fetch before battle must check for null.
				if (soundBundleKey != null)
				{

					return new List<Bundles.BundleKey>()
					{
						soundBundleKey
					};
				}
				else
				{
					return null;
				}

			}
		}

		public static SoundEvent FromXml(XMLNode node)
		{
			if (node.ElementName != SoundEvent.NodeName)
			{
				return null;
			}

			var e = new SoundEvent();
			e.FriendlyName = node.GetAttribute("n");
			node.TryGetAttributeValue("t", out e.time);
			e.soundBundleKey = Bundles.BundleKey.FromSerializableString(node.GetAttribute("bk"));
			e.spawnSoundPoint = EffectPoint.FromXml(node.GetFirstNodeOfType("ssp"));
			return e;
		}

		public XMLNode ToXml()
		{
			var node = new XMLNode(NodeName);
			node.SetAttribute("n", this.FriendlyName);
			node.SetAttribute("t", this.Time.ToString());
			if (this.soundBundleKey != null)
			{
				node.SetAttribute("bk", this.soundBundleKey.ToSerializableString());
			}
			// spawnSoundPoint is dereferenced here, so it must be set before ToXml is called.
			node.AddNode(spawnSoundPoint.ToXML("ssp"));

			return node;
		}


	}
}
