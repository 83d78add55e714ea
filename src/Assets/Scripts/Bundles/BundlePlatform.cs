/*
 * Four target platforms for bundles, valued 0 through 3 in declared order.
 */
namespace Bundles
{
	public enum BundlePlatform
	{
		macOS,
		Windows,
		iOS,
		Android
	}
}
