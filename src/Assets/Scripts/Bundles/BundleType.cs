/*
 * Single-bit flags that combine by bitwise OR; no member names the zero value.
 */
using System;


namespace Bundles
{
	[Flags]
	public enum BundleType
	{
		Quest = 1,
		Item = 2,
		Npc = 4,
		Prop = 8,
		ExplorableScene = 16,
		BattleScene = 32,
		Unused1 = 64,
		AudioGroup = 128,
		Music = 256,
		Generic = 512,
		ParticleEffect = 1024,
		Animation = 2048,
	}
}
