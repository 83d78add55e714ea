/*
 * Describes a timed battle visual event with display names and the asset bundles it references.
 */
using System.Collections.Generic;

namespace Battle
{
	public interface IVisualEvent
	{
		string FriendlyName { get; set; }
		float Time { get; set; }
		string ShortName { get; }
		List<Bundles.BundleKey> ReferencedBundles { get; }
	}
}
