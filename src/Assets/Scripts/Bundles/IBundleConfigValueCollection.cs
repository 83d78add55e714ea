/*
 * Exposes a collection's bundle keys together with how many keys there are.
 */
using System.Collections.Generic;


namespace Bundles
{
	public interface IBundleConfigValueCollection
	{
		IEnumerable<BundleKey> Keys { get; }
		int NumKeys { get; }
	}
}
