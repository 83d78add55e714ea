using Bundles;

// An NPC's definition as far as its bundles go: its media (avatar) and icon bundles, keyed by the NPC key.
public class NPCDefn
{
	private const string IconBundleKeySubtypePrefix = "ICN";
	private const string MediaBundleKeySubtypePrefix = "MDA";

	public static BundleKey CreateIconBundleKey(string npcKey)
	{
		return string.IsNullOrEmpty(npcKey) ? null : new BundleKey(BundleType.Npc, npcKey, IconBundleKeySubtypePrefix);
	}

	public static BundleKey CreateMediaBundleKey(string npcKey)
	{
		return string.IsNullOrEmpty(npcKey) ? null : new BundleKey(BundleType.Npc, npcKey, MediaBundleKeySubtypePrefix);
	}
}
