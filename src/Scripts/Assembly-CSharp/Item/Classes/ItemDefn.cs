/*
 * Holds one item's definition as read from an XML item node: its identity, category, stack limit,
 * a details node with description, tags, battle behaviour, usage flags and profession and level
 * limits, and a table of stat bonuses for clothes. FromXML fills the fields, and ToXML writes the
 * top-level ones back and then appends the details node. FullDescription and checkRequirements
 * both read the restriction fields, and checkRequirements compares them with the current level and
 * profession from StatsManager.Instance. The details property, the IsGendered setter and ToXML all
 * write into the same _details node, and they create that node if the item was loaded without one.
 * The static helpers build and test bundle keys from a subtype prefix with an optional gender
 * suffix, and they add or strip the recipe suffix on item keys.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Bundles;
using Battle;

namespace Item
{
	[Serializable]
	public class ItemDefn
	{
        /// <summary>
        /// Names of nodes and attributes in the item XML. From these, FromXML reads the details,
        /// desc, tags, order, junk, hide, usable-outside-battle, number-of-uses, profession and
        /// level names from inside the details node.
        /// </summary>
        public const string DetailsNodeName = "details";
        public const string DescriptionNodeName = "desc";
        public const string TagsAttributeName = "tags";
        public const string RecipeNodeName = "recipe";
        public const string RecipeIngredientNodeName = "ing";
        public const string RAChapterAttributeName = "chpkey";
        public const string QuestKeyAttributeName   = "qkey";
        public const string OrderValueAttributeName = "order";
        public const string JunkValueAttributeName  = "junk";
        public const string HiddenAttributeName     = "hide";
        public const string CanTargetFriendlyAttributeName  = "tfriend";
        public const string CanTargetEnemyAttributeName  = "tenemy";
        public const string ColorPrimaryName = "clr1";
        public const string ColorSecondaryName = "clr2";
        public const string ItemCostName = "ItemCost";
        public const string CurrencyTypeName = "CurrencyType";
        public const string ProfessionRestriction1Name = "ProfessionRes1";
        public const string ProfessionRestriction2Name = "ProfessionRes2";
        public const string MinLevelName = "MinLevel";
        public const string MaxLevelName = "MaxLevel";
        public const string IsUsableOutsideOfBattleName = "IsUsableOutsideBattle";
        public const string NumberUsesName = "NumberUses";
        public const string OutsideBattleDurationName = "OutsideBattleDuration";
        public const string OutsideBattleStatusEffectTypeName = "OOBStatusEffectType";
        public const string OutsideOfBattleStatusEffectParametersName = "OOBStatusParameters";

        public const string PageType = "ptype";
      
        public const string SubcategoryHat = "Hat";
        public const string SubcategoryMask = "Mask";

        public string key;
        public string name;
		public string description;
		public ItemCategory category;
        public string subCategory = string.Empty;
		public string tags;
		public string soundKey;

        /// <summary>
        /// The default of None only lasts when the item has no details node. Otherwise FromXML sets
        /// this field from the attribute, and when the attribute is missing it falls back to the
        /// profession whose value is 1.
        /// </summary>
        public StatsManager.Profession professionRestriction1 = StatsManager.Profession.None;
        public StatsManager.Profession professionRestriction2 = StatsManager.Profession.None;

        /// <summary>
        /// FromXML sets this to 1 when the item node has no "max" attribute.
        /// </summary>
        public int maxAmount; // the most items you can have of one type. If its 1 then it wont stack
		public bool memberOnly;

        public bool IsUsableInBattle;
        public bool IsUsableOutsideBattle;


        /// <summary>
        /// Both orderValue and junkValue become 0 when the details node lacks the attribute,
        /// because FromXML calls GetValueOrDefault on the nullable result.
        /// </summary>
        public int orderValue;
        public int junkValue;

        public bool isHidden;

        /// <summary>
        /// A value of 0 means "no bound" for maxLevelReq. For minLevelReq, 0 lets any level of 0 or
        /// more pass.
        /// </summary>
        public int minLevelReq;
        public int maxLevelReq;

        /// <summary>
        /// FromXML sets this only for Useable items that have a details node, and then defaults it
        /// to 1. For any other item it keeps its previous value, which is 0 on a new instance.
        /// </summary>
        public int maxUses;

        /// <summary>
        /// Parsed from the "behaviour" child of the details node and exposed read-only through
        /// BattleBehaviour.
        /// </summary>
        private ItemBehaviourDefn battleBehaviour;
        /// <summary>
        /// Null when the loaded item had no details node. The IsGendered and HasPopup getters read
        /// this field directly, so a query never creates a node; the details property does create
        /// one.
        /// </summary>
        private XMLNode _details;

        /// <summary>
        /// Filled only for Clothes. Once loaded, it has an entry under every stat label, and the
        /// entry is 0 when the attribute is absent.
        /// </summary>
        public Dictionary<string, int> statBonuses = new Dictionary<string, int>();
        
        // Stat Bonus Labels
        public static string DurabilityLabel = "Durability";
        /// <summary>
        /// Each label does two jobs: it is the attribute name FromXML reads from the details node,
        /// and it is the key under which that value is stored in statBonuses.
        /// </summary>
        public static string HealthLabel = "Health";
        public static string DodgeLabel = "Dodge";
        public static string HPPerTurnLabel = "HPPerTurn";
        public static string ArmourLabel = "Armour";
        public static string ResVenomLabel = "ResVenom";
        public static string ResDiseaseLabel = "ResDisease";
        public static string ResIceLabel = "ResIce";
        public static string ResFireLabel = "ResFire";
        public static string LevelLabel = "Level";
        public static string AccuracyLabel = "Accuracy";
        public static string CriticalLabel = "Critical";
        public static string ResGasLabel = "ResGas";
        public static string ResAcidLabel = "ResAcid";
        public static string CharSpeedLabel = "CharSpeed";
        public static string ResElectricLabel = "ResElectric";
        public static string ResPiercingLabel = "ResPiercing";
        public static string ResBluntLabel = "ResBlunt";
        public static string ResCutLabel = "ResCut";
        public static string ResStunLabel = "ResStun";
        public static string DamageModLabel = "DamageMod";
        public static string HealingModLabel = "HealingMod";
        public static string InitiativeLabel = "Initiative";
        public static string ReflectLabel = "Reflect";
        public static string ResSonicLabel = "ResSonic";
        public static string ResLightLabel = "ResLight";
        public static string AttractionLabel = "Attraction";
        public static string RepairLabel = "Repair";
        public static string FirstAidLabel = "FirstAid";
        public static string CraftingLabel = "Crafting";
        public static string XPRateLabel = "XPRate";
        public static string HPRateLabel = "HPRate";
        public static string DuraRateLabel = "DuraRate";
        public static string ConsumableModLabel = "ConsumableMod";
        public static string ResDarkLabel = "ResDark";
        public static string ResSteamLabel = "ResSteam";
        public static string ResRadiationLabel = "ResRadiation";
        public static string ResWaterLabel = "ResWater";
        public static string ResDizzyLabel = "ResDizzy";
        public static string ResEmpLabel = "ResEmp";
        public static string ResFogfireLabel = "ResFogfire";
        public static string ResOilLabel = "ResOil";

        /// <summary>
        /// Builds the text line by line. It adds the plural name of each profession restriction
        /// that is not None, then "Min Level" and "Max Level" lines when they are above 0, then the
        /// description. For example, with restriction 1 set, min 5 and max 0, the result is
        /// "&lt;plural&gt;\nMin Level: 5\n" followed by the description.
        /// </summary>
        public string FullDescription
        {
            get
            {
                // Adding a null description to a string adds nothing, so an item with no
                // restrictions and no description yields "".
                string resultString = "";

                // Restrictions
                if (professionRestriction1 != StatsManager.Profession.None)
                {
                    resultString += StatsManager.ProfessionPlural[professionRestriction1] + "\n";
                }

                if(professionRestriction2 != StatsManager.Profession.None)
                {
                    resultString += StatsManager.ProfessionPlural[professionRestriction2] + "\n";
                }

                if(minLevelReq > 0)
                {
                    resultString += "Min Level: " + minLevelReq + "\n";
                }

                if(maxLevelReq > 0)
                {
                    resultString += "Max Level: " + maxLevelReq + "\n";
                }

                // Description
                resultString += description;

                return resultString;
            }
        }

        /// <summary>
        /// The getter is false when no details node exists. The setter goes through the details
        /// property, so it creates the node if needed, and it stores the value as bool.ToString
        /// text.
        /// </summary>
        public bool IsGendered
        {
            get { return _details != null && _details.GetBoolean("gen", false); }
            set { details.SetAttribute("gen", value.ToString()); }
        }

        /// <summary>
        /// Reads the "popup" attribute. It is false when the item has no details node.
        /// </summary>
        public bool HasPopup 
        {
            get { return _details != null && _details.GetBoolean("popup", false); }
        }

		public ItemBehaviourDefn BattleBehaviour
		{
			get { return battleBehaviour; }
		}

		/// <summary>
		/// The first read with no loaded details creates an empty "details" node and keeps it.
		/// Every later read, and ToXML, then gets the same node.
		/// </summary>
		public XMLNode details
		{
			get {
                // some defintions do not have details nodes
                if (_details == null)
                {
                    _details = new XMLNode(DetailsNodeName);
                }

                return _details;
            }
			set { _details = value; }
        }


        // Does this item meet the player's requirements to use it?
        public bool checkRequirements(out string message)
        {
            // The message stays "" when every check passes.
            message = "";

            if ((maxLevelReq > 0)
                    && (StatsManager.Instance.CurrentLevel > maxLevelReq))
            {
                message = "You are too high level!";
                return false;
            }

            if (StatsManager.Instance.CurrentLevel < minLevelReq)
            {
                message = "You are too low level!";
                return false;
            }

            // Applies only when at least one restriction is set, and passes when any restriction
            // that is not None equals the current profession. For example, with restriction 1 = A,
            // restriction 2 = None and current profession B, the check fails; with current
            // profession A, it passes.
            if (((professionRestriction1 != StatsManager.Profession.None) || (professionRestriction2 != StatsManager.Profession.None))
                && !(((professionRestriction1 == StatsManager.Instance.CurrentProfression) && (professionRestriction1 != StatsManager.Profession.None))
                || ((professionRestriction2 == StatsManager.Instance.CurrentProfression) && (professionRestriction2 != StatsManager.Profession.None))))
            {
                message = "This item is Profession Restricted!";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does a substring test on the raw tags attribute, so a tag matches any part of the
        /// string, not only whole tags. Null tags give false.
        /// </summary>
        public bool HasTag(string tag)
		{
			return (tags != null) && tags.Contains(tag);
		}

        /// <summary>
        /// Reads the top-level attributes first, then reads the detail fields only when a details
        /// node exists. category has to be set before the Useable and Clothes blocks below, because
        /// both branch on it. An empty or missing "cat" attribute gives ItemCategory.None.
        /// </summary>
        public void FromXML(XMLNode itemNode)
        {
            this.key = itemNode.GetString("key");
            this.name = itemNode.GetTextNode("name");
            this.category = string.IsNullOrEmpty(itemNode.GetString("cat")) ? ItemCategory.None : StringUtil.ParseEnum<ItemCategory>(itemNode.GetString("cat"));
            this.subCategory = itemNode.GetString("subcat");
            this.maxAmount = itemNode.GetInteger("max", 1);
            this.memberOnly = itemNode.GetBoolean("memberOnly", false);

            // Replaces any earlier _details, including one created lazily by the details property,
            // with this node's details child or null.
            _details = itemNode.GetFirstNodeOfType(DetailsNodeName);

            if (_details != null)
            {
                description = _details.GetTextNode(DescriptionNodeName);
                tags = _details.GetAttribute(TagsAttributeName);
                // Passes the "behaviour" child to FromXml even when the details node has no such
                // child.
                battleBehaviour = BaseBehaviourDefn.FromXml<ItemBehaviourDefn>(_details.GetFirstNodeOfType("behaviour"));
                soundKey = _details.GetAttribute("soundKey");
                junkValue = _details.GetInteger(JunkValueAttributeName).GetValueOrDefault();
                orderValue = _details.GetInteger(OrderValueAttributeName).GetValueOrDefault();
                isHidden = _details.GetBoolean(HiddenAttributeName, false);
                IsUsableInBattle = _details.GetBoolean("isUsableInBattle", false);
                IsUsableOutsideBattle = _details.GetBoolean(IsUsableOutsideOfBattleName, false);
                // When an attribute is absent, the profession falls back to the enum value 1, and
                // the min and max levels fall back to 0.
                professionRestriction1 = (StatsManager.Profession)_details.GetInteger(ProfessionRestriction1Name, 1);
                professionRestriction2 = (StatsManager.Profession)_details.GetInteger(ProfessionRestriction2Name, 1);
                minLevelReq = _details.GetInteger(MinLevelName, 0);
                maxLevelReq = _details.GetInteger(MaxLevelName, 0);
            }

            // Read number of uses from XML
            if (category == ItemCategory.Useable && _details != null)
            {
                maxUses = _details.GetInteger(NumberUsesName, 1);
            }

            // Writes an entry for every label, using 0 when the attribute is absent, so a lookup
            // by any label finds an entry for clothes. Repeated loads overwrite the same keys.
            if (category == ItemCategory.Clothes && _details != null)
            {
                statBonuses[DurabilityLabel] = _details.GetInteger(DurabilityLabel).GetValueOrDefault();
                statBonuses[HealthLabel] = _details.GetInteger(HealthLabel).GetValueOrDefault();
                statBonuses[DodgeLabel] = _details.GetInteger(DodgeLabel).GetValueOrDefault();
                statBonuses[HPPerTurnLabel] = _details.GetInteger(HPPerTurnLabel).GetValueOrDefault();
                statBonuses[ArmourLabel] = _details.GetInteger(ArmourLabel).GetValueOrDefault();
                statBonuses[ResVenomLabel] = _details.GetInteger(ResVenomLabel).GetValueOrDefault();
                statBonuses[ResDiseaseLabel] = _details.GetInteger(ResDiseaseLabel).GetValueOrDefault();
                statBonuses[ResIceLabel] = _details.GetInteger(ResIceLabel).GetValueOrDefault();
                statBonuses[ResFireLabel] = _details.GetInteger(ResFireLabel).GetValueOrDefault();
                statBonuses[LevelLabel] = _details.GetInteger(LevelLabel).GetValueOrDefault();
                statBonuses[AccuracyLabel] = _details.GetInteger(AccuracyLabel).GetValueOrDefault();
                statBonuses[CriticalLabel] = _details.GetInteger(CriticalLabel).GetValueOrDefault();
                statBonuses[ResGasLabel] = _details.GetInteger(ResGasLabel).GetValueOrDefault();
                statBonuses[ResAcidLabel] = _details.GetInteger(ResAcidLabel).GetValueOrDefault();
                statBonuses[CharSpeedLabel] = _details.GetInteger(CharSpeedLabel).GetValueOrDefault();
                statBonuses[ResElectricLabel] = _details.GetInteger(ResElectricLabel).GetValueOrDefault();
                statBonuses[ResPiercingLabel] = _details.GetInteger(ResPiercingLabel).GetValueOrDefault();
                statBonuses[ResBluntLabel] = _details.GetInteger(ResBluntLabel).GetValueOrDefault();
                statBonuses[ResCutLabel] = _details.GetInteger(ResCutLabel).GetValueOrDefault();
                statBonuses[ResStunLabel] = _details.GetInteger(ResStunLabel).GetValueOrDefault();
                statBonuses[DamageModLabel] = _details.GetInteger(DamageModLabel).GetValueOrDefault();
                statBonuses[HealingModLabel] = _details.GetInteger(HealingModLabel).GetValueOrDefault();
                statBonuses[InitiativeLabel] = _details.GetInteger(InitiativeLabel).GetValueOrDefault();
                statBonuses[ReflectLabel] = _details.GetInteger(ReflectLabel).GetValueOrDefault();
                statBonuses[ResSonicLabel] = _details.GetInteger(ResSonicLabel).GetValueOrDefault();
                statBonuses[ResLightLabel] = _details.GetInteger(ResLightLabel).GetValueOrDefault();
                statBonuses[AttractionLabel] = _details.GetInteger(AttractionLabel).GetValueOrDefault();
                statBonuses[RepairLabel] = _details.GetInteger(RepairLabel).GetValueOrDefault();
                statBonuses[FirstAidLabel] = _details.GetInteger(FirstAidLabel).GetValueOrDefault();
                statBonuses[CraftingLabel] = _details.GetInteger(CraftingLabel).GetValueOrDefault();
                statBonuses[XPRateLabel] = _details.GetInteger(XPRateLabel).GetValueOrDefault();
                statBonuses[HPRateLabel] = _details.GetInteger(HPRateLabel).GetValueOrDefault();
                statBonuses[DuraRateLabel] = _details.GetInteger(DuraRateLabel).GetValueOrDefault();
                statBonuses[ConsumableModLabel] = _details.GetInteger(ConsumableModLabel).GetValueOrDefault();
                statBonuses[ResDarkLabel] = _details.GetInteger(ResDarkLabel).GetValueOrDefault();
                statBonuses[ResSteamLabel] = _details.GetInteger(ResSteamLabel).GetValueOrDefault();
                statBonuses[ResRadiationLabel] = _details.GetInteger(ResRadiationLabel).GetValueOrDefault();
                statBonuses[ResWaterLabel] = _details.GetInteger(ResWaterLabel).GetValueOrDefault();
                statBonuses[ResDizzyLabel] = _details.GetInteger(ResDizzyLabel).GetValueOrDefault();
                statBonuses[ResEmpLabel] = _details.GetInteger(ResEmpLabel).GetValueOrDefault();
                statBonuses[ResFogfireLabel] = _details.GetInteger(ResFogfireLabel).GetValueOrDefault();
                statBonuses[ResOilLabel] = _details.GetInteger(ResOilLabel).GetValueOrDefault();
            }
        }

        /// <summary>
        /// Builds an "item" node with the top-level attributes and appends the details node, which
        /// the property creates if it does not exist. Fields that FromXML took from the details
        /// node, such as description, tags and levels, are not written back from the fields. They
        /// appear only as far as they are still present in that node.
        /// </summary>
        public XMLNode ToXML()
        {
            var retVal = new XMLNode("item");
            retVal.SetAttribute("key",key);
            retVal.AddTextNode("name", name);
            retVal.SetAttribute("cat", category.ToString());
            retVal.SetAttribute("subcat", subCategory);
            retVal.SetAttribute("soundKey", soundKey);
            retVal.SetAttribute("max", maxAmount.ToString());
            retVal.SetAttribute("memberOnly", memberOnly.ToString());

            // Writes the flag into the stored details node itself, and only when it is true. A
            // false value leaves any existing attribute as it is.
            if (IsUsableInBattle)
            {
                details.SetAttribute("isUsableInBattle", true.ToString());
            }

            retVal.AddNode(details);

            return retVal;
        }

		#region Bundle Keys

        /// <summary>
        /// Subtypes are either a bare prefix or the prefix plus "_" plus the gender, for example
        /// "ICN" or "ICN_" followed by the gender's text.
        /// </summary>
        private const string IconBundleKeySubtypePrefix = "ICN";
		private const string MediaBundleKeySubtypePrefix = "MDA";
		private const string PopupBundleKeySubtypePrefix = "POP";
        private const string BundleKeySubtypeSeparator = "_";

        /// <summary>
        /// Does a case-insensitive prefix test on Subtype, so gendered subtypes such as "ICN_" plus
        /// a gender also count. A null key or an empty subtype gives false.
        /// </summary>
        public static bool IsIconBundleKey(Bundles.BundleKey key)
        {
            if (key == null || string.IsNullOrEmpty(key.Subtype))
            {
                return false;
            }

            return key.Subtype.StartsWith(IconBundleKeySubtypePrefix, StringComparison.OrdinalIgnoreCase);
        }

		/// <summary>
		/// Follows the same rule as IsIconBundleKey, but for the "MDA" prefix.
		/// </summary>
		public static bool IsMediaBundleKey(Bundles.BundleKey key)
		{
			if (key == null || string.IsNullOrEmpty(key.Subtype))
			{
				return false;
			}

			return key.Subtype.StartsWith(MediaBundleKeySubtypePrefix, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Follows the same rule as IsIconBundleKey, but for the "POP" prefix.
		/// </summary>
		public static bool IsPopupBundleKey(Bundles.BundleKey key)
		{
			if (key == null || string.IsNullOrEmpty(key.Subtype))
			{
				return false;
			}

			return key.Subtype.StartsWith(PopupBundleKeySubtypePrefix, StringComparison.OrdinalIgnoreCase);
		}

        /// <summary>
        /// Checks for the female suffix before the male suffix, and both checks ignore case. It
        /// returns null when the key is null, the subtype is empty, or neither suffix matches.
        /// </summary>
        public static Gender GetGenderOfBundleKey(Bundles.BundleKey key)
        {
            if (key == null || string.IsNullOrEmpty(key.Subtype))
            {
                return null;
            }

            if (key.Subtype.EndsWith(BundleKeySubtypeSeparator + Gender.FEMALE, StringComparison.OrdinalIgnoreCase))
            {
                return Gender.FEMALE;
            }
            else if(key.Subtype.EndsWith(BundleKeySubtypeSeparator + Gender.MALE, StringComparison.OrdinalIgnoreCase))
            {
                return Gender.MALE;
            }

            return null;
        }

        /// <summary>
        /// Strips the recipe suffix first, so a recipe key gets the same icon key as its item; the
        /// media and popup keys keep the raw key. For example, "Boots_Recipe" with isGendered true
        /// and gender G gives BundleKey(Item, "Boots", "ICN_" + G). The gender is appended only
        /// when isGendered is true and gender is not null.
        /// </summary>
        public static BundleKey CreateIconBundleKey(string itemKey, bool isGendered = false, Gender gender = null)
        {
            if (string.IsNullOrEmpty(itemKey))
            {
                return null;
            }

			string sanitizedKey = RemoveRecipeSuffix (itemKey);

			if (isGendered && gender != null)
			{
				return new BundleKey (BundleType.Item, sanitizedKey, IconBundleKeySubtypePrefix + BundleKeySubtypeSeparator + gender);
			}

			return new BundleKey(BundleType.Item, sanitizedKey, IconBundleKeySubtypePrefix);
        }

		/// <summary>
		/// Returns null for an empty item key. Otherwise it builds an "MDA" key from the unchanged
		/// item key, gendered under the same rule as the icon key.
		/// </summary>
		public static BundleKey CreateMediaBundleKey(string itemKey, bool isGendered = false, Gender gender = null)
		{
			if (string.IsNullOrEmpty(itemKey))
			{
				return null;
			}

			if(isGendered && gender != null)
			{
				return new BundleKey(BundleType.Item, itemKey, MediaBundleKeySubtypePrefix + BundleKeySubtypeSeparator + gender);
			}
			return new BundleKey(BundleType.Item, itemKey, MediaBundleKeySubtypePrefix);
		}

        /// <summary>
        /// Returns null for an empty item key. Otherwise it builds a "POP" key with no gender
        /// suffix.
        /// </summary>
        public static BundleKey CreatePopupBundleKey(string itemKey)
        {
            if (string.IsNullOrEmpty(itemKey))
            {
                return null;
            }

            return new BundleKey(BundleType.Item, itemKey, PopupBundleKeySubtypePrefix);
        }

        #endregion

        #region Recipes

        /// <summary>
        /// Does a case-insensitive test for a trailing "_Recipe", so "Hat_recipe" counts as a
        /// recipe.
        /// </summary>
        public static bool CheckIfRecipe(string r)
        {
            return r.EndsWith("_Recipe", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Is this actually a recipe - if so don't add more to it.
        /// </summary>
        /// <returns>The key with the recipe suffix.</returns>
        /// <param name="r">The item key.</param>
        public static string AddRecipeSuffix(string r)
        {
            // Calling this again on its own result changes nothing: "Hat" becomes "Hat_Recipe",
            // and "Hat_Recipe" or "Hat_recipe" is returned as it is.
            if(CheckIfRecipe(r))
            {
                return r;
            }
            return r = r + "_Recipe";
        }

        /// <summary>
        /// Removes the recipe suffix.
        /// </summary>
        /// <returns>The key without the recipe suffix.</returns>
        /// <param name="r">The item key.</param>
        public static string RemoveRecipeSuffix(string r)
        {
            // Replace is case-sensitive and removes every occurrence anywhere in the key. So
            // "Hat_recipe" is unchanged, while "A_RecipeB" becomes "AB".
            r = r.Replace("_Recipe", "");
            return r;
        }

        #endregion 

	}
}
