/*
 * Describes one resolution in a chain: the conditions, hits and status effects to apply, plus
 * optional visuals. ToSFSObject packs it for the server, writing the conditions, the hit and
 * effect details, and the visuals each as XML text. The ToFriendlyString family renders readable
 * "If... / Hit... / Add..." text for display.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace Battle
{
	public class ResolutionDefn
	{
		public int ChainIndex { get; private set; }
		public string ChainId { get; private set; }
		private List<ResolutionConditionDefn> conditions;
		public IEnumerable<ResolutionConditionDefn> Conditions { get { return conditions; } }
		public TargetedHitsDefn Hits { get; private set; }
		private List<TargetedStatusEffectDefn> statusEffects;
		public IEnumerable<TargetedStatusEffectDefn> StatusEffects { get { return statusEffects; } }
		public VisualResolution Visuals { get; private set; }

		/// <summary>
		/// Leaves ChainIndex at 0 and ChainId null.
		/// </summary>
		private ResolutionDefn()
		{
			Hits = null;
			conditions = new List<ResolutionConditionDefn>();
			statusEffects = new List<TargetedStatusEffectDefn>();
			Visuals = null;
		}

		/// <summary>
		/// The lists are stored as the same references the caller passed, so later changes by the
		/// caller show through.
		/// </summary>
		public ResolutionDefn(int chainIndex, string chainId, List<ResolutionConditionDefn> conditions,
		                      TargetedHitsDefn hits, List<TargetedStatusEffectDefn> effects)
		{
			ChainIndex = chainIndex;
			ChainId = chainId;
			this.conditions = conditions;
			Hits = hits;
			statusEffects = effects;
		}

		public void SetVisuals(VisualResolution visuals)
		{
			Visuals = visuals;
		}

		/// <summary>
		/// Keys are "chainIndex", "chainId", "conditions" (a "cons" element), "details" (a
		/// "details" element holding the hits and a "sefs" element) and, when visuals exist,
		/// "visuals". Non-null condition and effect lists are written even when empty, giving an
		/// empty element.
		/// </summary>
		public ISFSObject ToSFSObject()
		{
			ISFSObject obj = new SFSObject();
			obj.PutInt("chainIndex", ChainIndex);
			obj.PutUtfString("chainId", ChainId);

			if (Conditions != null)
			{
				XMLNode conditionsNode = new XMLNode("cons");
				foreach (var condition in Conditions)
				{
					XMLNode conditionNode = condition.ToXml();
					if (conditionNode != null)
					{
						conditionsNode.AddNode(conditionNode);
					}
				}
				obj.PutUtfString("conditions", conditionsNode.ToString());
			}

			XMLNode detailsNode = new XMLNode("details");
			if (Hits != null)
			{
				XMLNode hitsNode = Hits.ToXml();
				if (hitsNode != null)
				{
					detailsNode.AddNode(hitsNode);
				}
			}

			if (this.StatusEffects != null)
			{
				XMLNode sefsNode = new XMLNode("sefs");
				foreach (var statusEffect in this.StatusEffects)
				{
					XMLNode statusEffectNode = statusEffect.ToXml();
					if (statusEffectNode != null)
					{
						sefsNode.AddNode(statusEffectNode);
					}
				}
				detailsNode.AddNode(sefsNode);
			}

			obj.PutUtfString("details", detailsNode.ToString());

			if (Visuals != null)
			{
				XMLNode visualsNode = Visuals.ToXml();
				if (visualsNode != null)
				{
					obj.PutUtfString("visuals", visualsNode.ToString());
				}
			}

			return obj;
		}

		/// <summary>
		/// Example: one condition with target T and effect E gives "If...\n    T has E\n"; no
		/// conditions give an empty string.
		/// </summary>
		public string ConditionsToFriendlyString()
		{
			string FriendlyName = string.Empty;
			if (conditions.Count > 0)
			{
				FriendlyName += "If...";
				FriendlyName += "\n";
				foreach (ResolutionConditionDefn condition in conditions)
				{
					FriendlyName += "    " + condition.Target + " has " + condition.StatusEffect;
					FriendlyName += "\n";
				}
			}
			return FriendlyName;
		}

		/// <summary>
		/// Expects Hits to be set. A hit line is written only when the default hit's damage is
		/// non-zero at either end. Min and Max are put in order first, so damage 5..3 with HitCount
		/// 2 reads "    2x 3 to 5 {type} damage to {target}".
		/// </summary>
		public string HitsToFriendlyString()
		{
			string FriendlyName = string.Empty;
			if (Hits.DefaultHit.Damage.Min != 0 || Hits.DefaultHit.Damage.Max != 0)
			{
				DamageDefn damageDefn = Hits.DefaultHit.Damage;
				int min = Mathf.Min(damageDefn.Min, damageDefn.Max);
				int max = Mathf.Max(damageDefn.Min, damageDefn.Max);
				string damageText = min == max ? min.ToString() : string.Format("{0} to {1}", min, max);
				FriendlyName += string.Format("    {0}x {1} {2} damage to {3}", Hits.HitCount,
				                              damageText, damageDefn.Type, Hits.DefaultHit.Target);
				// Primary and the enum's default value get no splash text. Any other party member
				// adds splash scaled by SplashDamageMultiplier, so damage 3..5 at 0.5 gives " with
				// 1.5 to 2.5 splash". The single-value form is chosen by whether the base min
				// equals max.
				switch (Hits.DefaultHit.Target.PartyMember)
				{
				case Target.PartyMemberType.Primary:
				case default(Target.PartyMemberType):
					break;
				default:
					float multiplier = Hits.DefaultHit.SplashDamageMultiplier;
					float minSplash = Mathf.Min(damageDefn.Min * multiplier, damageDefn.Max * multiplier);
					float maxSplash = Mathf.Max(damageDefn.Min * multiplier, damageDefn.Max * multiplier);
					string splashText = min == max ? minSplash.ToString() : string.Format("{0} to {1}", minSplash, maxSplash);
					FriendlyName += string.Format(" with {0} splash", splashText);
					break;
				}
				FriendlyName += "\n";
			}
			return FriendlyName;
		}

		/// <summary>
		/// Writes one line per status effect, using the type's ToName() and the target, each
		/// indented four spaces.
		/// </summary>
		public string StatusEffectsToFriendlyString()
		{
			string FriendlyName = string.Empty;
			foreach (TargetedStatusEffectDefn statusEffectDefn in statusEffects)
			{
				FriendlyName += "    " + statusEffectDefn.Defn.Type.ToName() + " status to " + statusEffectDefn.Target;
				FriendlyName += "\n";
			}
			return FriendlyName;
		}

		/// <summary>
		/// Joins the three sections. Hits count as present on the same non-zero test used by
		/// HitsToFriendlyString. The effects heading reads "And add..." after hits but "Add..." on
		/// its own.
		/// </summary>
		public string ToFriendlyString()
		{
			string FriendlyName = ConditionsToFriendlyString();

			bool hasHits = Hits.DefaultHit.Damage.Min != 0 || Hits.DefaultHit.Damage.Max != 0;
			if (hasHits)
			{
				FriendlyName += "Hit...";
				FriendlyName += "\n";
				FriendlyName += HitsToFriendlyString();
			}
			if (statusEffects.Count > 0)
			{
				FriendlyName += hasHits ? "And add..." : "Add...";
				FriendlyName += "\n";
				FriendlyName += StatusEffectsToFriendlyString();
			}

			return FriendlyName;
		}
	}
}
