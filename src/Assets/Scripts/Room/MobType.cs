/*
 * Holds a mob type's battle settings and serialises them into a mob node whose details child
 * carries the spinner, scaling, loot table, difficulty and battle-complete values. It also builds
 * icon and media bundle keys from a type key.
 */
using System;

/// <summary>
/// Information about a Mob Type (needed for battle prefab)
/// </summary>
[Serializable]
public class MobType  {
    public string key; // key for mobs
    public string name; // name for display
    public float spinnerMultiplier;
    public bool enemyChargeScaling;
    public string lootTableKey;
    public int difficulty;
    public string onBattleComplete;

    private XMLNode _config;
    /// <summary>
    /// Reading config creates an empty details node if none exists, which then makes ToXML include
    /// it.
    /// </summary>
    public XMLNode config {
        get {
            if(_config == null) {
                _config = new XMLNode("details");
            }
            return _config;
        }
        set {
            _config = value;
        }
    }

    /// <summary>
    /// Returns null for a null or empty key, so callers must handle a missing key.
    /// </summary>
    public static Bundles.BundleKey CreateIconBundleKey(string mobTypeKey) {
        if (string.IsNullOrEmpty(mobTypeKey)) {
            return null;
        }

        return new Bundles.BundleKey(Bundles.BundleType.Item, mobTypeKey, "ICN");
    }

    public static Bundles.BundleKey CreateMediaBundleKey(string mobTypeKey) {
        if (string.IsNullOrEmpty(mobTypeKey)) {
            return null;
        }

        return new Bundles.BundleKey(Bundles.BundleType.Item, mobTypeKey, "MDA");
    }

    public XMLNode ToXML() {
        XMLNode node = new XMLNode("mob");
        node.SetAttribute("key", key);
        node.SetAttribute("name", name);
        // With no config, only key and name are written. Otherwise the fields are written onto the
        // shared config node itself before it is attached.
        if(_config != null) {
            _config.SetAttribute("spinner", spinnerMultiplier.ToString());
            _config.SetAttribute("scaling", enemyChargeScaling.ToString());
            _config.SetAttribute("lootTable", lootTableKey);
            _config.SetAttribute("diff", difficulty.ToString());
            _config.SetAttribute("battlecomplete", onBattleComplete);

            node.AddNode(_config);
        }
        return node;
    }
}
