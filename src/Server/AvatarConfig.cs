/*
 * Represents a player avatar as a mapping from equipment slot to item, plus a gender and a color
 * pack, and converts it to and from an XML string. ParseConfig reads the "gen" attribute, the
 * "colors" node and the "slot" nodes, and falls back to AddDefault when fewer than two slots are
 * stored. ToString writes the same names. CreateDefault and ResetItemToDefault fill slots from
 * GetDefaultUserItem's fixed keys. DownloadConfigBundles starts each equipped item's bundle
 * download, and IsConfigBundlesReady is then polled for progress and for a failed body. Gender is
 * a closed set of two instances looked up by their one-letter names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bundles;
using Item;
using UnityEngine;
using Xml;

/// <summary>
/// Gender of the player avatar (for eg. in UI)
/// </summary>
public sealed class Gender {
    /// <summary>
    /// Declared before MALE and FEMALE because static initializers run in text order and each
    /// constructor registers itself here; below them it would still be null during their
    /// construction.
    /// </summary>
    private static readonly Dictionary<string, Gender> instance = new Dictionary<string, Gender>();

    public static readonly Gender MALE = new Gender(1, "M");
    public static readonly Gender FEMALE = new Gender(2, "F");

    public readonly string name;

    private Gender(int value, string name) {
        this.name = name;
        Gender.instance[name] = this;
    }

    public override string ToString() {
        return name;
    }

    /// <summary>
    /// Only the registered names "M" and "F" convert; any other string throws InvalidCastException.
    /// </summary>
    public static explicit operator Gender(string str) {
        Gender result;
        if (instance.TryGetValue(str, out result)) {
            return result;
        }
        throw new InvalidCastException();
    }
}

public class AvatarConfig {
    /// <summary>
    /// Where the items this player is currently using are.
    /// </summary>
    public enum EquipableSlots {
        /// <summary>
        /// Member names are written as slot "id" attributes by ToString and read back by name in
        /// ParseConfig.
        /// </summary>
        Hat,
        Hair,
        Head,
        Mask,
        Body,
        Ranged,
        Melee,
        Gauntlet,
    };

    // Color key identifiers
    public const string SKIN_BASE = "sb";
    /// <summary>
    /// Keys into characterColors.colors, filled by CreateDefault with the matching preset colors.
    /// </summary>
    public const string SKIN_HIGH = "sh";
    public const string LIPS_BLUSH = "lb";
    public const string HAIR_BASE = "hb";
    public const string HAIR_ACC = "ha";
    public const string HAIR_HIGH = "hh";
    public const string EYE = "eye";

    /// <summary>
    /// One item per slot; assigning a slot replaces its item, and only the body slot cannot be
    /// removed.
    /// </summary>
    public Dictionary<EquipableSlots, UserItem> itemSlots = new Dictionary<EquipableSlots, UserItem>();
    protected XMLNode node;
    public ColorPack characterColors = new ColorPack();
    public Gender gender = Gender.MALE;

    // Default colors
    public static Color presetSkinBase = new Color(0.42745f, 0.388235f, 0.325f, 0f);
    /// <summary>
    /// Like every preset here, alpha is 0.
    /// </summary>
    public static Color presetSkinHigh = new Color(0.8156f, 0.666666f, 0.631372f, 0f);
    public static Color presetEyes = new Color(0.4666666f, 0.61960787f, 0.470585f, 0f);
    public static Color presetLipsBlush = new Color(0.68235f, 0.533333f, 0.533333f, 0f);
    public static Color presetHairBase = new Color(0.15686f, 0.15686f, 0.1921f, 0f);
    public static Color presetHairAccessory = new Color(0f, 0f, 0f, 0f);
    public static Color presetHairHigh = new Color(.415686f, .415686f, 0.4392157f, 0f);
    public static Color presetClothes1 = new Color(.745f, 0, 0, 0f);
    public static Color presetClothes2 = new Color(.01f, .11760f, .21960f, 0f);

    // Helper to parse an avatar config
    public static AvatarConfig ParseConfig(string config) {
        AvatarConfig conf = new AvatarConfig();
        conf.node = XMLNodeHandler.convert(config);
        // A config without a "gen" attribute parses as female, unlike CreateDefault, which
        // defaults to male.
        conf.gender = (Gender)conf.node.GetString("gen", "F");

        // Character colors
        conf.characterColors = ColorPack.CreateFromNode(conf.node.GetFirstNodeOfType("colors"));

        // Parse all the slots of the avatar
        if (conf.node.GetNodesOfType("slot").Count < 2) {
            // Handling the default avatar where nothing has been stored.
            AvatarConfig.AddDefault(conf); 
        } else {
            // Slots whose id is not a slot name are skipped, and a repeated id keeps the last
            // item.
            foreach (XMLNode slotNode in conf.node.GetNodesOfType("slot")) {
                // Extant part 
                UserItem extant = new UserItem();
                extant.FromXML(slotNode.GetFirstNodeOfType("uitem"));
                EquipableSlots orderEnum;
                if (slotNode.TryGetEnumAttributeValue("id", out orderEnum)) {
                    conf.itemSlots[orderEnum] = extant;
                }
            }
        }

        return conf;
    }

    public override string ToString() {
        XMLNode n = new XMLNode();
        n.ElementName = "config";
        // Uses the same element and attribute names that ParseConfig reads.
        n.SetAttribute("gen", this.gender.ToString());

        // Let's make the nodes
        foreach (KeyValuePair<EquipableSlots, UserItem> pair in this.itemSlots) {
            XMLNode slot = new XMLNode();
            slot.ElementName = "slot";
            slot.SetAttribute("id", pair.Key.ToString());
            slot.AddNode(pair.Value.ToXML());
            n.AddNode(slot);
        }

        // Custom colors
        if (characterColors != null) {
            XMLNode node = characterColors.ToXml();
            node.ElementName = "colors";
            n.AddNode(node);
        }

        return n.ToString();
    }


    // Defaults an avatar
    public static AvatarConfig CreateDefault(bool isMale = true) {
        AvatarConfig conf = new AvatarConfig();
        conf.gender = (isMale) ? Gender.MALE : Gender.FEMALE;

        // Default body item
        XMLNode empty = new XMLNode("details");
        // The body item starts with an empty "details" node, unlike AddDefault, which sets two
        // clothing colors.
        UserItem item = AvatarConfig.GetDefaultUserItem(EquipableSlots.Body);
        item.SetDetails(empty);
        conf.EquipItem(AvatarConfig.EquipableSlots.Body, item);

        // Default head and hair items
        conf.ResetItemToDefault(EquipableSlots.Head);
        conf.ResetItemToDefault(EquipableSlots.Hair);

        // Default character colors.
        conf.characterColors.colors[SKIN_BASE] = presetSkinBase;
        conf.characterColors.colors[SKIN_HIGH] = presetSkinHigh;
        conf.characterColors.colors[HAIR_BASE] = presetHairBase;
        conf.characterColors.colors[HAIR_HIGH] = presetHairHigh;
        conf.characterColors.colors[HAIR_ACC] = presetHairAccessory;
        conf.characterColors.colors[LIPS_BLUSH] = presetLipsBlush;
        conf.characterColors.colors[EYE] = presetEyes;
        return conf;
    }

    public static void AddDefault(AvatarConfig conf) {
        UserItem item = AvatarConfig.GetDefaultUserItem(EquipableSlots.Body);

        XMLNode details = item.Details;
        // Clothing colors are stored as the text of Color.ToString.
        details.SetAttribute("clr1", presetClothes1.ToString());
        details.SetAttribute("clr2", presetClothes2.ToString());
        item.SetDetails(details);
        ItemManager.Instance.UpdateItem(item.defn.key, 1, details);

        conf.EquipItem(EquipableSlots.Body, item);
        conf.ResetItemToDefault(EquipableSlots.Head);
        conf.ResetItemToDefault(EquipableSlots.Hair);
    }

    /// <summary>
    /// Only Hair, Head and Body have default keys; every other slot gets null.
    /// </summary>
    private static UserItem GetDefaultUserItem(EquipableSlots slot) {
        string key;
        switch (slot) {
            case EquipableSlots.Hair:
                key = "HAIR_Urchin";
                break;
            case EquipableSlots.Head:
                key = "HEAD_Normal";
                break;
            case EquipableSlots.Body:
                key = "BODY_StarterRags";
                break;
            default:
                return null;
        }
        return new UserItem(key, 0);
    }

    public void DownloadConfigBundles(bool downloadAsync) {
        foreach(KeyValuePair<EquipableSlots, UserItem> pair in itemSlots) {
            ItemDefn defn = pair.Value.defn;
            // Gendered items resolve to a bundle for this avatar's gender, so the key depends on
            // the current gender.
            BundleKey bundleKey = ItemDefn.CreateMediaBundleKey(defn.key, defn.IsGendered, gender);
            Requests.RequestType requestType = downloadAsync ? Requests.RequestType.PCAvatarBundleAsync : Requests.RequestType.PCAvatarBundle;
            // Only starts downloads; readiness is checked later through IsConfigBundlesReady.
            BundleManager.Instance.IsAssetDownloadedAndStartIfNeeded(bundleKey, requestType);
        }
    }

    public bool IsConfigBundlesReady(out float progress, out bool error) {
        progress = 0f;
        error = false;
        float totalProgress = 0f;
        bool isReady = true;
        foreach (KeyValuePair<EquipableSlots, UserItem> pair in itemSlots) {
            ItemDefn defn = pair.Value.defn;
            BundleKey bundleKey = ItemDefn.CreateMediaBundleKey(defn.key, defn.IsGendered, gender);

            // A failed download counts as 0 progress but does not hold readiness back; only a
            // failed body sets error.
            if (BundleManager.Instance.HasAssetDownloadFailed(bundleKey)) {
                // If the body is missing then something has gone wrong so resort to safety mode.
                if (pair.Key == EquipableSlots.Body) {
                    error = true;
                }
            } else if (BundleManager.Instance.IsAssetDownloaded(bundleKey)) {
                totalProgress += 1f;
            } else {
                isReady = false;
                // Pending bundles add their partial progress and make the config not ready.
                totalProgress += BundleManager.Instance.GetDownloadProgress(bundleKey);
            }
        }

        // Average over slots: three slots with two downloaded and one at 0.5 give 2.5 / 3, about
        // 0.83, and false. With no slots this is 0/0, which is NaN.
        progress = totalProgress / itemSlots.Count;
        return isReady;
    }

    public void ResetItemToDefault(AvatarConfig.EquipableSlots slot) {
        UserItem ui = AvatarConfig.GetDefaultUserItem(slot);
        // A slot without a default is emptied rather than left as it is.
        if (ui == null) {
            this.UnequipItem(slot);
        } else {
            this.EquipItem(slot, ui);
        }
    }

    public void EquipItem(AvatarConfig.EquipableSlots slot, string key) {
        EquipItem(slot, new UserItem(key, 0));
    }

    public void EquipItem(AvatarConfig.EquipableSlots slot, UserItem ui) {
        // Overwrites any item already in the slot.
        this.itemSlots[slot] = ui;
    }

    public void UnequipItem(AvatarConfig.EquipableSlots slot) {
        if (slot == AvatarConfig.EquipableSlots.Body) {
            return; // Cannot unequip the body. Only reset to default
        }
        itemSlots.Remove(slot);
    }
}
