using System;
using BitStream;
using System.Collections.Generic;
using Bundles;
using UI;
using UnityEngine;

namespace Battle
{
	/// <summary>
	/// Describes where an effect is placed: a parent choice, one bind point of each kind and an
	/// offset. It round-trips through XML using short attribute names.
	/// </summary>
	[Serializable]
	public struct EffectPoint
	{
		public PointParent parent;
		public AvatarBindPoint avatarBindPoint;
		public WorldBindPoint worldBindPoint;
		public WeaponBindPoint weaponBindPoint;
		public Vector3 offset;

		public EffectPoint(
			PointParent parent, 
			AvatarBindPoint avatarBP, 
			WorldBindPoint worldBP, 
			WeaponBindPoint weaponBP, 
			Vector3 offset)
		{
			this.parent = parent;
			avatarBindPoint = avatarBP;
			worldBindPoint = worldBP;
			weaponBindPoint = weaponBP;
			this.offset = offset;
		}

		/// <summary>
		/// Each enum is written as its integer value, so renumbering any of these enums changes
		/// what previously saved data means when it is loaded again. The offset is stored as a
		/// child node named "o" rather than as an attribute.
		/// </summary>
		public XMLNode ToXML(string nodeName = "ep")
		{
			var node = new XMLNode(nodeName);
			node.SetAttribute("p", ((int)parent).ToString());
			node.SetAttribute("pbp", ((int)avatarBindPoint).ToString());
			node.SetAttribute("wbp", ((int)worldBindPoint).ToString());
			node.SetAttribute("webp", ((int)weaponBindPoint).ToString());
			
			node.AddNode(GameObjectUtil.Vector3ToXml(offset, "o"));
    
			return node;
		}
		
		/// <summary>
		/// Starts from the default struct, so a null node yields all-default fields. Any missing
		/// attribute leaves its field at enum value 0; for example, a node with only p="2" gives
		/// parent (PointParent)2 and the other bind points at 0.
		/// </summary>
		public static EffectPoint FromXml(XMLNode node)
		{
			EffectPoint pt = new EffectPoint();
			
			if (node != null)
			{
				int val;
				// The same val is reused for every attribute. The casts are unchecked, so an
				// integer with no matching enum member is stored as is.
				if (node.TryGetAttributeValue("p", out val))
				{
					pt.parent = (PointParent)val;
				}

				if (node.TryGetAttributeValue("pbp", out val))
				{
					pt.avatarBindPoint = (AvatarBindPoint)val;
				}
				
				if (node.TryGetAttributeValue("wbp", out val))
				{
					pt.worldBindPoint = (WorldBindPoint)val;
				}
				
				if (node.TryGetAttributeValue("webp", out val))
				{
					pt.weaponBindPoint = (WeaponBindPoint)val;
				}

				XMLNode vectorNode = node.GetFirstNodeOfType("o");
				pt.offset = vectorNode.GetVector3();
			}

			return pt;
		}
	}
	
	/// <summary>
	/// Describes one timed visual playback: its kind, end time, animation source, optional movement
	/// and jump curves, and lists of timed events. It persists as a single XML element named by
	/// NodeName.
	/// </summary>
	[Serializable]
	public class VisualResolution
	{
		public enum ResolutionType
		{
			Status,
			Avatar,
			NPC
		}
		public ResolutionType resolutionType;
		/// <summary>
		/// Stays at 3 seconds when a loaded node has no "et" attribute.
		/// </summary>
		public float endTime = 3.0f;
		private const string NodeName = "visuals";
		/// <summary>
		/// Only written and read when resolutionType is Avatar.
		/// </summary>
		public Bundles.BundleKey avatarAnimationKey;
		public int npcAnimationIndex;
		public bool move;
		public AnimationCurve movementCurve = new AnimationCurve();
		public bool jump;
		public float jumpHeight;
		public AnimationCurve jumpingCurve = new AnimationCurve();
		
		[SerializeField] public List<ImpactEvent> impactPoints = new List<ImpactEvent>();
		[SerializeField] public List<SoundEvent> soundEvents = new List<SoundEvent>();
		[SerializeField] public List<EffectEvent> effectEvents = new List<EffectEvent>();
		[SerializeField] public List<ObjectEvent> objectEvents = new List<ObjectEvent>();
		[SerializeField] public List<CameraShakeEvent> cameraShakeEvents = new List<CameraShakeEvent>();
		[SerializeField] public List<FootstepEvent> footStepEvents = new List<FootstepEvent>();
		
		/// <summary>
		/// Returns null for a null node or any element not named "visuals". Otherwise it starts
		/// from a fresh instance, so each absent attribute leaves that field's initial value in
		/// place. Each event list is read from its own wrapper child; a missing wrapper leaves the
		/// list empty, and items whose FromXml returns null are dropped.
		/// </summary>
		public static VisualResolution FromXml(XMLNode node)
		{
			if (node == null || node.ElementName != NodeName)
			{
				return null;
			}

			VisualResolution vr = new VisualResolution();
			
			// The type is stored by enum member name (ToXml uses ToString), so renaming a member
			// stops older data from matching it.
			node.TryGetEnumAttributeValue("type", out vr.resolutionType);
			node.TryGetAttributeValue("et", out vr.endTime);

			// The type must be read before this check, because it decides whether "avak" is looked
			// at at all.
			if (vr.resolutionType == ResolutionType.Avatar)
				vr.avatarAnimationKey = Bundles.BundleKey.FromSerializableString(node.GetAttribute("avak"));

			node.TryGetAttributeValue("npcai", out vr.npcAnimationIndex);

			node.TryGetAttributeValue("m", out vr.move);
			XMLNode movementNode = node.GetFirstNodeOfType("mCurve");
			// The curve is only read when its child node is present; otherwise the empty curve
			// from the field initializer remains.
			if (movementNode != null)
			{
				movementNode.TryGetAnimationCurve(out vr.movementCurve);
			}
			
			node.TryGetAttributeValue("j", out vr.jump);
			node.TryGetAttributeValue("jh", out vr.jumpHeight);

			XMLNode jumpingNode = node.GetFirstNodeOfType("jCurve");
			if (jumpingNode != null)
			{
				jumpingNode.TryGetAnimationCurve(out vr.jumpingCurve);
			}
			
			// Each list is found by its wrapper name. ToXml writes objList before fstList while
			// this method reads them the other way round.
			XMLNode impactNode = node.GetFirstNodeOfType("ipList");
			if (impactNode != null)
			{
				List<XMLNode> impactEvents = impactNode.GetNodesOfType("imp");
				if (impactEvents != null)
				{
					foreach (var impactEvent in impactEvents)
					{
						ImpactEvent iE = ImpactEvent.FromXml(impactEvent);
						if (iE != null)
						{
							vr.impactPoints.Add(iE);
						}
					}
				}
			}
			
			XMLNode soundNode = node.GetFirstNodeOfType("seList");
			if (soundNode != null)
			{
				List<XMLNode> soundEvents = soundNode.GetNodesOfType("sfx");
				if (soundEvents != null)
				{
					foreach (var soundEvent in soundEvents)
					{
						SoundEvent sE = SoundEvent.FromXml(soundEvent);
						if (sE != null)
						{
							vr.soundEvents.Add(sE);
						}
					}
				}
			}
			
			XMLNode effectNode = node.GetFirstNodeOfType("eeList");
			if (effectNode != null)
			{
				List<XMLNode> effectEvents = effectNode.GetNodesOfType("vfx");
				if (effectEvents != null)
				{
					foreach (var effectEvent in effectEvents)
					{
						EffectEvent efE = EffectEvent.FromXml(effectEvent);
						if (efE != null)
						{
							vr.effectEvents.Add(efE);
						}
					}
				}
			}
			
			XMLNode footStepNode = node.GetFirstNodeOfType("fstList");
			if (footStepNode != null)
			{
				List<XMLNode> footStepEvents = footStepNode.GetNodesOfType("fst");
				if (footStepEvents != null)
				{
					foreach (var footStepEvent in footStepEvents)
					{
						FootstepEvent efE = FootstepEvent.FromXml(footStepEvent);
						if (efE != null)
						{
							vr.footStepEvents.Add(efE);
						}
					}
				}
			}
			
			XMLNode objectNode = node.GetFirstNodeOfType("objList");
			if (objectNode != null)
			{
				List<XMLNode> objectEvents = objectNode.GetNodesOfType("obj");
				if (objectEvents != null)
				{
					foreach (var objectEvent in objectEvents)
					{
						ObjectEvent oE = ObjectEvent.FromXml(objectEvent);
						if (oE != null)
						{
							vr.objectEvents.Add(oE);
						}
					}
				}
			}
			
			XMLNode cameraShakeNode = node.GetFirstNodeOfType("shkList");
			if (cameraShakeNode != null)
			{
				List<XMLNode> cameraShakeEvents = cameraShakeNode.GetNodesOfType("shk");
				if (cameraShakeEvents != null)
				{
					foreach (var cameraShakeEvent in cameraShakeEvents)
					{
						CameraShakeEvent csE = CameraShakeEvent.FromXml(cameraShakeEvent);
						if (csE != null)
						{
							vr.cameraShakeEvents.Add(csE);
						}
					}
				}
			}

			return vr;
		}

		/// <summary>
		/// Writes every attribute, both curves and all six wrapper nodes even when a list is empty,
		/// so a later FromXml finds each wrapper. Booleans are written with bool.ToString and
		/// numbers with ToString.
		/// </summary>
		public XMLNode ToXml()
		{
			XMLNode node = new XMLNode(NodeName);
			node.SetAttribute("type", resolutionType.ToString());
			node.SetAttribute("et", endTime.ToString());
			
			// Mirrors FromXml: the key is only meaningful for Avatar resolutions.
			if (resolutionType == ResolutionType.Avatar)
				node.SetAttribute("avak", avatarAnimationKey.ToSerializableString());
			
			node.SetAttribute("npcai", npcAnimationIndex.ToString());
			node.SetAttribute("m", move.ToString());
			node.AddNode(GameObjectUtil.AnimationCurveToXml(movementCurve, "mCurve"));
			node.SetAttribute("j", jump.ToString());
			node.SetAttribute("jh", jumpHeight.ToString());
			node.AddNode(GameObjectUtil.AnimationCurveToXml(jumpingCurve, "jCurve"));

			XMLNode impactNode = new XMLNode("ipList");

			foreach (ImpactEvent impactEvent in impactPoints)
			{
				impactNode.AddNode(impactEvent.ToXml());
			}
			
			node.AddNode(impactNode);
			
			XMLNode soundNode = new XMLNode("seList");

			foreach (SoundEvent soundEvent in soundEvents)
			{
				soundNode.AddNode(soundEvent.ToXml());
			}
			
			node.AddNode(soundNode);
			
			XMLNode effectNode = new XMLNode("eeList");

			foreach (EffectEvent effectEvent in effectEvents)
			{
				effectNode.AddNode(effectEvent.ToXml());
			}
			
			node.AddNode(effectNode);
			
			XMLNode objectNode = new XMLNode("objList");

			foreach (ObjectEvent objectEvent in objectEvents)
			{
				objectNode.AddNode(objectEvent.ToXml());
			}
			
			node.AddNode(objectNode);
			
			XMLNode cameraShakeNode = new XMLNode("shkList");

			foreach (CameraShakeEvent cameraShakeEvent in cameraShakeEvents)
			{
				cameraShakeNode.AddNode(cameraShakeEvent.ToXml());
			}
			
			node.AddNode(cameraShakeNode);
			
			XMLNode footStepNode = new XMLNode("fstList");

			foreach (FootstepEvent footStepEvent in footStepEvents)
			{
				footStepNode.AddNode(footStepEvent.ToXml());
			}
			
			node.AddNode(footStepNode);
			
			return node;
		}

		public List<BundleKey> GetAllReferencedBundleKeys()
		{
		  var allKeys = new List<BundleKey>();

		  return allKeys;
		}
	}
		
	/// <summary>
	/// ScriptableObject that owns a VisualResolution plus a flat events list mirroring five of its
	/// typed lists. Edits should go through AddEvent, DeleteEvent and ClearEvents so the flat list
	/// and the typed lists stay in step.
	/// </summary>
	[Serializable]
	public class VisualResolutionAsset : ScriptableObject
	{
		public VisualResolution resolution;

		/// <summary>
		/// Not serialized, so it is rebuilt from the typed lists by Initialise each time OnEnable
		/// runs.
		/// </summary>
		[NonSerialized]
		public List<IVisualEvent> events;
		
		public GameObject previewGameObject;
		public AnimationClip previewAnimationClip;

		public BundleKey selectedGameObjectKey;

		/// <summary>
		/// Guarantees resolution exists before Initialise, which reads its lists.
		/// </summary>
		public void OnEnable()
		{
			if (resolution == null)
			{
				resolution = new VisualResolution();
			}

			Initialise();
		}

		/// <summary>
		/// Builds the flat list in the order sound, effect, object, camera shake, footstep.
		/// impactPoints are not copied into it.
		/// </summary>
		private void Initialise()
		{
			events = new List<IVisualEvent>();
			
			foreach (var soundEvent in resolution.soundEvents)
			{
				events.Add(soundEvent);
			}
			
			foreach (var effectEvent in resolution.effectEvents)
			{
				events.Add(effectEvent);
			}
			
			foreach (var objectEvent in resolution.objectEvents)
			{
				events.Add(objectEvent);
			}
			
			foreach (var cameraShakeEvent in resolution.cameraShakeEvents)
			{
				events.Add(cameraShakeEvent);
			}
			
			foreach (var footStepEvent in resolution.footStepEvents)
			{
				events.Add(footStepEvent);
			}
		}

		/// <summary>
		/// Appends to the flat list and then to each typed list whose type the event matches, via
		/// as-casts. An event of none of these five types lands only in the flat list. Adding the
		/// same instance twice stores it twice. Returns the argument unchanged.
		/// </summary>
		public IVisualEvent AddEvent(IVisualEvent eventToAdd)
		{
			events.Add(eventToAdd);
			
			if (eventToAdd as SoundEvent != null)
			{
				resolution.soundEvents.Add(eventToAdd as SoundEvent);
			}
			
			if (eventToAdd as EffectEvent != null)
			{
				resolution.effectEvents.Add(eventToAdd as EffectEvent);
			}
			
			if (eventToAdd as ObjectEvent != null)
			{
				resolution.objectEvents.Add(eventToAdd as ObjectEvent);
			}
			
			if (eventToAdd as CameraShakeEvent != null)
			{
				resolution.cameraShakeEvents.Add(eventToAdd as CameraShakeEvent);
			}
			
			if (eventToAdd as FootstepEvent != null)
			{
				resolution.footStepEvents.Add(eventToAdd as FootstepEvent);
			}

			return eventToAdd;
		}

		/// <summary>
		/// List.Remove drops only the first matching occurrence, so an instance added twice needs
		/// two deletes. Deleting an event that is not present does nothing.
		/// </summary>
		public void DeleteEvent(IVisualEvent eventToDelete)
		{
			events.Remove(eventToDelete);
			
			if (eventToDelete as SoundEvent != null)
			{
				resolution.soundEvents.Remove(eventToDelete as SoundEvent);
			}
			
			if (eventToDelete as EffectEvent != null)
			{
				resolution.effectEvents.Remove(eventToDelete as EffectEvent);
			}
			
			if (eventToDelete as ObjectEvent != null)
			{
				resolution.objectEvents.Remove(eventToDelete as ObjectEvent);
			}
			
			if (eventToDelete as CameraShakeEvent != null)
			{
				resolution.cameraShakeEvents.Remove(eventToDelete as CameraShakeEvent);
			}
			
			if (eventToDelete as FootstepEvent != null)
			{
				resolution.footStepEvents.Remove(eventToDelete as FootstepEvent);
			}
		}

		/// <summary>
		/// Empties the flat list and the five typed lists it mirrors. impactPoints and the other
		/// resolution settings are left as they are.
		/// </summary>
		public void ClearEvents()
		{
			events.Clear();
			
			resolution.soundEvents.Clear();
			resolution.effectEvents.Clear();
			resolution.objectEvents.Clear();
			resolution.cameraShakeEvents.Clear();
			resolution.footStepEvents.Clear();
		}
	}
}
