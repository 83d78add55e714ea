/*
 * Describes a spawned visual effect: which particle bundle to load and when, the EffectPoints it
 * starts and ends at, three movement curves over moveTime, and a duration with its override flag.
 * FromXml and ToXml map it to a "vfx" element. Scalars go in attributes, and the curves and the
 * two points go in child elements, so VisualResolution can keep a list of them inside its
 * "eeList".
 */
using BitStream;
using System.Collections.Generic;
using UI;
using UnityEngine;

namespace Battle
{
	[System.Serializable]
	public class EffectEvent : IVisualEvent
	{
		public const string NodeName = "vfx";
		[SerializeField] private float time;
		[SerializeField] private string friendlyName = "Unnamed";
		public Bundles.BundleKey particleBundleKey;
		public MoveType moveType;
		public AnimationCurve moveCurve = new AnimationCurve();
		public AnimationCurve moveCurveY = new AnimationCurve();
		public AnimationCurve moveCurveX = new AnimationCurve();
		public float moveTime;
		public EffectPoint spawnEffectPoint;
		public EffectPoint endEffectPoint;
		public bool durationOverride;
		public float duration;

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

		public string ShortName => "VFX";

		/// <summary>
		/// Yields a one-item list holding the particle key, or null rather than an empty list when
		/// no key is set, so callers must handle null.
		/// </summary>
		public List<Bundles.BundleKey> ReferencedBundles
		{
			get
			{
				if (particleBundleKey != null)
				{
					return new List<Bundles.BundleKey> { particleBundleKey };
				}
				
				return null;
			}
		}

		public static EffectEvent FromXml(XMLNode node)
		{
			if (node.ElementName != NodeName)
			{
				return null;
			}

			EffectEvent ee = new EffectEvent();
			ee.FriendlyName = node.GetAttribute("n");
			node.TryGetAttributeValue("t", out ee.time);
			ee.particleBundleKey = Bundles.BundleKey.FromSerializableString(node.GetAttribute("bk"));

			int mType;
			// moveType changes only when "mType" parses as an int. It holds the enum's integer
			// value, the same number ToXml writes.
			if (node.TryGetAttributeValue("mType", out mType))
			{
				ee.moveType = (MoveType)mType;
			}
			
			node.GetFirstNodeOfType("mCurve").TryGetAnimationCurve(out ee.moveCurve);
			node.GetFirstNodeOfType("mCurveY").TryGetAnimationCurve(out ee.moveCurveY);
			// moveCurveX is read from the "mCurveZ" child, the name ToXml writes it under, so the
			// two stay consistent.
			node.GetFirstNodeOfType("mCurveZ").TryGetAnimationCurve(out ee.moveCurveX);
			node.TryGetAttributeValue("mTime", out ee.moveTime);

			ee.spawnEffectPoint = EffectPoint.FromXml(node.GetFirstNodeOfType("sep"));
			ee.endEffectPoint = EffectPoint.FromXml(node.GetFirstNodeOfType("eep"));
			node.TryGetAttributeValue("eto", out ee.durationOverride);
			node.TryGetAttributeValue("et", out ee.duration);

			return ee;
		}

		public XMLNode ToXml()
		{
			XMLNode node = new XMLNode(NodeName);
			node.SetAttribute("n", FriendlyName);
			node.SetAttribute("t", Time.ToString());
			if (particleBundleKey != null)
			{
				node.SetAttribute("bk", particleBundleKey.ToSerializableString());
			}

			node.SetAttribute("mType", ((int)moveType).ToString());
			node.AddNode(GameObjectUtil.AnimationCurveToXml(moveCurve, "mCurve"));
			node.AddNode(GameObjectUtil.AnimationCurveToXml(moveCurveY, "mCurveY"));
			node.AddNode(GameObjectUtil.AnimationCurveToXml(moveCurveX, "mCurveZ"));
			node.SetAttribute("mTime", moveTime.ToString());
			
			// Each EffectPoint becomes its own child element, named "sep" or "eep" instead of the
			// default "ep", which is how FromXml tells the start point from the end point.
			node.AddNode(spawnEffectPoint.ToXML("sep"));
			node.AddNode(endEffectPoint.ToXML("eep"));
			node.SetAttribute("eto", durationOverride.ToString());
			node.SetAttribute("et", duration.ToString());
			
			return node;
		}
	}
}
